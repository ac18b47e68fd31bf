using System;
using Org.Json;
using Xamarin.Facebook;

namespace MivaTec
{
	/// <summary>
	/// Passes the JSON answer of a Graph "me" request to HandleCompleted.
	/// </summary>
	public class CustomGraphCallBack<T> : Java.Lang.Object, GraphRequest.IGraphJSONObjectCallback
	{
		public Action<T> HandleCompleted { get; set; }

		public void OnCompleted (JSONObject json, GraphResponse response)
		{
			if (HandleCompleted != null) {
				HandleCompleted ((T)(object)json);
			}
		}
	}
}
