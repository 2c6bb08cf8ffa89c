/*
 * Declares an exception type that adds nothing to Exception beyond its name.
 */
using System;

namespace UnityRest
{
	public class BadRequestException : Exception
	{

	}
}
