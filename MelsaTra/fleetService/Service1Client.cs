/*
 * Runs four string-returning fleet service operations in an event-based pattern over a WCF
 * channel. Each xxxAsync method hands a channel call and an event-raising callback to Invoke.
 * Invoke queues the call behind the current opening task, runs it on the thread pool, then posts
 * the outcome back through an AsyncOperation. Calls started after OpenAsync wait for that open.
 * Handlers receive per-operation ResultCompletedEventArgs subclasses whose Result rethrows a
 * stored error.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace MelsaTra.fleetService
{
	/// <summary>
	/// Event-based client of the fleet web service: each xxxAsync call starts the request and raises
	/// xxxCompleted afterwards, on the synchronization context that made the call.
	/// </summary>
	public class Service1Client : ClientBase<IService1>
	{
		public Service1Client(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

		public event EventHandler<getConsumerKeyCompletedEventArgs> getConsumerKeyCompleted;
		public event EventHandler<getLocationsCompletedEventArgs> getLocationsCompleted;
		public event EventHandler<AddNotificationCompletedEventArgs> AddNotificationCompleted;
		public event EventHandler<changePushTokenCompletedEventArgs> changePushTokenCompleted;

		// Calls made while the client is opening wait for the open to end.
		Task opening = Task.CompletedTask;

		public Task OpenAsync()
		{
			// Later Invoke calls chain on the task stored here, and the same task is returned so
			// the caller can also await the open.
			return opening = Task.Factory.FromAsync(((ICommunicationObject)this).BeginOpen(null, null), ((ICommunicationObject)this).EndOpen);
		}

		public void getConsumerKeyAsync(string username, string password, string appName, string os, string pushDeviceId, object userState)
		{
			// userState is captured by the lambda and placed in the event args, so a handler can
			// tell concurrent calls apart.
			Invoke(() => Channel.getConsumerKey(username, password, appName, os, pushDeviceId), (r, e, c) => getConsumerKeyCompleted?.Invoke(this, new getConsumerKeyCompletedEventArgs(r, e, c, userState)));
		}

		public void getLocationsAsync(string key, object userState)
		{
			Invoke(() => Channel.getLocations(key), (r, e, c) => getLocationsCompleted?.Invoke(this, new getLocationsCompletedEventArgs(r, e, c, userState)));
		}

		public void AddNotificationAsync(string key, double lat, double lon, double met, string equipment, string equipmentId, object userState)
		{
			Invoke(() => Channel.AddNotification(key, lat, lon, met, equipment, equipmentId), (r, e, c) => AddNotificationCompleted?.Invoke(this, new AddNotificationCompletedEventArgs(r, e, c, userState)));
		}

		public void changePushTokenAsync(string key, string os, string token, object userState)
		{
			Invoke(() => Channel.changePushToken(key, os, token), (r, e, c) => changePushTokenCompleted?.Invoke(this, new changePushTokenCompletedEventArgs(r, e, c, userState)));
		}

		void Invoke(Func<string> call, Action<string, Exception, bool> completed)
		{
			// Created on the calling thread so it captures that thread's synchronization context;
			// PostOperationCompleted later posts there and ends the operation.
			var operation = AsyncOperationManager.CreateOperation(null);
			// The first continuation runs the blocking channel call on the thread pool. The second
			// maps the task: a result only on RanToCompletion, otherwise null. A fault surfaces as
			// the AggregateException's inner exception, and cancellation as the cancelled flag; a
			// faulted call gives (null, its exception, false).
			opening.ContinueWith(_ => call(), TaskScheduler.Default).ContinueWith(t => operation.PostOperationCompleted(_ =>
				completed(t.Status == TaskStatus.RanToCompletion ? t.Result : null, t.Exception?.InnerException, t.IsCanceled), null));
		}
	}

	public class ResultCompletedEventArgs : AsyncCompletedEventArgs
	{
		readonly string result;

		public ResultCompletedEventArgs(string result, Exception error, bool cancelled, object userState) : base(error, cancelled, userState)
		{
			this.result = result;
		}

		public string Result
		{
			// Throws InvalidOperationException when cancelled or TargetInvocationException
			// wrapping the error, so a failed call's Result throws instead of returning null.
			get { RaiseExceptionIfNecessary(); return result; }
		}
	}

	/// <summary>
	/// Adds no members; it gives this completed event its own argument type.
	/// </summary>
	public class getConsumerKeyCompletedEventArgs : ResultCompletedEventArgs
	{
		public getConsumerKeyCompletedEventArgs(string result, Exception error, bool cancelled, object userState) : base(result, error, cancelled, userState) { }
	}

	public class getLocationsCompletedEventArgs : ResultCompletedEventArgs
	{
		public getLocationsCompletedEventArgs(string result, Exception error, bool cancelled, object userState) : base(result, error, cancelled, userState) { }
	}

	public class AddNotificationCompletedEventArgs : ResultCompletedEventArgs
	{
		public AddNotificationCompletedEventArgs(string result, Exception error, bool cancelled, object userState) : base(result, error, cancelled, userState) { }
	}

	public class changePushTokenCompletedEventArgs : ResultCompletedEventArgs
	{
		public changePushTokenCompletedEventArgs(string result, Exception error, bool cancelled, object userState) : base(result, error, cancelled, userState) { }
	}
}
