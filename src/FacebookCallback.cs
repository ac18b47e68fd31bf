/*
 * Adapts the Facebook SDK's login callback interface to three settable actions. Each callback does
 * nothing when its action is unset, and a success result is cast to TResult through object, which
 * throws if the result is another type.
 */
using System;
using Xamarin.Facebook;

namespace MivaTec
{
	/// <summary>
	/// Passes the Facebook login callbacks to the actions the caller sets.
	/// </summary>
	public class FacebookCallback<TResult> : Java.Lang.Object, IFacebookCallback
	{
		public Action<TResult> HandleSuccess { get; set; }
		public Action HandleCancel { get; set; }
		public Action<FacebookException> HandleError { get; set; }

		public void OnSuccess (Java.Lang.Object result)
		{
			if (HandleSuccess != null) {
				HandleSuccess ((TResult)(object)result);
			}
		}

		public void OnCancel ()
		{
			if (HandleCancel != null) {
				HandleCancel ();
			}
		}

		public void OnError (FacebookException error)
		{
			if (HandleError != null) {
				HandleError (error);
			}
		}
	}
}
