/*
 * Sends a GET for item 5 and a POST creating item 6 through one RestClient on the base URL given
 * as the first argument. No callback runs until frames run, so Main runs them itself and exits
 * once both callbacks have counted in.
 */
using System;
using System.Threading;
using UnityRest;

public class Item
{
	public int id;
	public string name;
}

public static class Program
{
	public static void Main (string[] args)
	{
		var client = new RestClient ();
		client.Init (args [0], 10);
		int callbacks = 0;

		var get = new RestRequest ("items", Method.GET);
		get.AddParameter ("id", 5);
		client.ExecuteAsync<Item> (get, response =>
		{
			// data is read only when error is false.
			Console.WriteLine (response.error ? "GET error: " + response.errorMessage : "item " + response.data.id + ": " + response.data.name);
			callbacks++;
		});

		var post = new RestRequest ("items", Method.POST);
		post.AddParameter ("id", 6);
		post.AddParameter ("name", "pear");
		client.ExecuteAsync (post, response =>
		{
			Console.WriteLine ("POST error: " + response.error + " " + response.errorMessage);
			callbacks++;
		});

		// The host's part: run frames, as Unity's player loop would, until both callbacks came.
		while (callbacks < 2)
		{
			RestClient.RunFrame ();
			Thread.Sleep (10);
		}
	}
}
