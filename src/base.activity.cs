using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using Newtonsoft.Json;

namespace MivaTec
{
    /// <summary>
    /// Base activity that runs work off the UI thread with an optional modal progress dialog.
    /// </summary>
    public class BaseActivity : Activity
    {
        private ProgressDialog progressDialog;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            progressDialog = new ProgressDialog(this);
        }

        public BaseActivity()
        {
            // Registered in the constructor and removed in OnDestroy, so only living instances
            // stay on the process-wide event.
            System.AppDomain.CurrentDomain.UnhandledException += HandleExceptions;
        }

        protected override void OnDestroy()
        {
            System.AppDomain.CurrentDomain.UnhandledException -= HandleExceptions;
            base.OnDestroy();
        }

        void HandleExceptions(object sender, UnhandledExceptionEventArgs e)
        {
            // let's try to show it to the user
            var message = Utils.HandleAndroidException(sender, e);

            // The exception may come from any thread; the dialog is shown on the UI thread.
            RunOnUiThread(() =>
            {
                var alert = new AlertDialog.Builder(this);
                alert.SetMessage(message);
                alert.Show();
            });
        }

        /// <summary>
        /// Runs function(arg) on a worker thread, then calls next or exceptionHandling on the
        /// synchronization context of the caller, which is the UI thread when called from it. The
        /// msg text appears only when withPDialog is true.
        /// </summary>
        public void ExecuteInBackWithCatch<T>(int arg, Func<int, List<T>> function, Action<List<T>> next, Action<Exception> exceptionHandling, bool withPDialog, string msg)
        {
            Task<List<T>>.Factory.StartNew(() => {
                if (withPDialog)
                {
                    RunOnUiThread(() =>
                    {
                        // Replaces the dialog created in OnCreate. Dismiss later acts on whichever
                        // instance this field holds at that moment.
                        progressDialog = global::Android.App.ProgressDialog.Show(this, "", msg, false);
                    });
                }
                
                return function(arg);
            }).ContinueWith(t => {

                if (t.IsFaulted)
                {
                    // The dialog is closed before exceptionHandling runs. t.Exception is an
                    // AggregateException wrapping the real error.
                    if (withPDialog)
                    {
                        progressDialog.Dismiss();
                    }
                    exceptionHandling(t.Exception);
                }
                else
                {
                    if (withPDialog)
                    {
                        progressDialog.Dismiss();
                    }
                    next(t.Result);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
