/*
 * Parses a server reply carrying IsSuccess and Message, and copies both onto this object for the
 * request callbacks to inspect.
 */
using UnityEngine;
using Newtonsoft.Json;

public class Confirm{
	public bool IsSuccess;
	public string Message;

	public void ConvertRes(string data)
	{
		Res res = JsonConvert.DeserializeObject<Res> (data);
		// If the text deserializes to null, this line throws.
		this.IsSuccess = res.IsSuccess;
		this.Message = res.Message;
	}

	public class Res
	{
		public bool IsSuccess {get;set;}
		public string Message {get;set;}

		public Res()
		{
		}
	}
}
