/*
 * Collects setting changes from callers and applies them in batches to a freshly loaded copy of
 * the settings, then stores it. Each Update call queues its action and callbacks and starts a
 * background save. Each save pass waits on SettingsSaverLocker.OnlyOneSave, loads the settings,
 * runs every queued action in order, saves once, and then runs the queued save callbacks.
 */
using H5;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using static H5.Core.dom;

namespace Mosaik.API
{
	public class SettingSaver<T>
	{
		private readonly Func<Task<T>> GetSettings;
		private readonly Func<T, Task> SetSettings;

		private readonly List<Action<T>> settingUpdateActions = [];
		private readonly List<Func<T, Task>> onSaveCallbacks = [];
		private readonly List<Action<Exception>> onErrorCallbacks = [];

		public SettingSaver(Func<Task<T>> getSettings, Func<T, Task> setSettings)
		{
			this.GetSettings = getSettings;
			this.SetSettings = setSettings;
		}

		public void Update(Action<T> updateAction, Action<Exception> onErrorCallback = null)
		{
			this.settingUpdateActions.Add(updateAction);
			if (onErrorCallback != null)
				this.onErrorCallbacks.Add(onErrorCallback);
			this.TriggerSave();
		}

		public void Update(Action<T> updateAction, Action<T> onSaveCallback, Action<Exception> onErrorCallback = null)
		{
			this.settingUpdateActions.Add(updateAction);
			// Wraps the synchronous callback as a task-returning one, so all save callbacks can
			// share one list and be awaited the same way.
			this.onSaveCallbacks.Add(t =>
			{
				onSaveCallback(t);
				return Task.CompletedTask;
			});
			if (onErrorCallback != null)
				this.onErrorCallbacks.Add(onErrorCallback);
			this.TriggerSave();
		}

		public void Update(Action<T> updateAction, Func<T, Task> onSaveCallbackAsync, Action<Exception> onErrorCallback = null)
		{
			settingUpdateActions.Add(updateAction);
			onSaveCallbacks.Add(onSaveCallbackAsync);
			if (onErrorCallback != null)
				this.onErrorCallbacks.Add(onErrorCallback);
			TriggerSave();
		}

		public async Task UpdateAsync(Action<T> updateAction)
		{
			// Completes when the pass that runs this update has saved and its callbacks have
			// finished, or faults with that pass's exception.
			var tcs = new TaskCompletionSource<bool>();
			this.Update(updateAction, (T s) => 
			{ 
				tcs.TrySetResult(true); 
			}, (Exception e) => 
			{
				tcs.TrySetException(e); 
			});
			await tcs.Task; 
		}

		private void TriggerSave() => Task.Run(async () =>
		{
			//wait for the only save to finish
			await SettingsSaverLocker.OnlyOneSave.WaitAsync();

			// Stays null until the queues are drained, which tells the catch block whether the
			// failure came before the callbacks were taken.
			Action<Exception>[] errorCallbacks = null;

			try
			{
				// Several Update calls made before the lock frees are handled by one pass. For
				// example, three calls lead to one load, three actions and one save, and the two
				// later passes find this list empty and do nothing.
				if (this.settingUpdateActions.Any())
				{
					//Get the latest settings
					var latestSettings = await this.GetSettings();

					//Update the latest settings
					var updates = this.settingUpdateActions.ToArray();
					this.settingUpdateActions.Clear();

					var saveCallbacks = this.onSaveCallbacks.ToArray();
					this.onSaveCallbacks.Clear();
					errorCallbacks = this.onErrorCallbacks.ToArray();
					this.onErrorCallbacks.Clear();

					foreach (var update in updates)
						update(latestSettings);

					//save the new settings
					await this.SetSettings(latestSettings);

					if (saveCallbacks.Any())
					{
						foreach (var onSaveCallback in saveCallbacks)
							await onSaveCallback(latestSettings);
					}
				}
			}
			catch (Exception ex)
			{
				// When the load fails, the queued actions are not cleared and stay for a later
				// pass. The pending error callbacks are taken here, and if there are none, the
				// error is logged to the console.
				if (errorCallbacks == null)
				{
					errorCallbacks = this.onErrorCallbacks.ToArray();
					this.onErrorCallbacks.Clear();
				}

				if (errorCallbacks.Any())
				{
					foreach (var onErrorCallback in errorCallbacks)
						onErrorCallback(ex);
				}
				else
				{
					console.error("Failed to Update with SettingsSaver for ", typeof(T), ex);
				}
			}
			finally
			{
				SettingsSaverLocker.OnlyOneSave.Release();
			}
		}).FireAndForget();
	}
}
