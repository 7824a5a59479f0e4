namespace Lantedor.ITS.DMS.Common.Dms
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using Newtonsoft.Json;
	using Sdk;

	/// <summary>
	///     User configurable Library for Dms
	/// </summary>
	public class Library
	{
		/// <summary>
		///     Messages which are available to send to the Dms
		/// </summary>
		[JsonProperty("Messages")]
		private readonly List<DMSLibraryMsg> _Messages = new List<DMSLibraryMsg>();

		/// <summary>
		///     The name of the Library
		/// </summary>
		public string Name { get; set; } = "Library";

		/// <summary>
		///     The messages which are currently 'Selected'
		/// </summary>
		public IEnumerable<DMSLibraryMsg> SelectedMessages
		{
			// Returns a sorted copy taken under the lock, so callers can enumerate it while other
			// threads change the selection.
			get
			{
				List<DMSLibraryMsg> ret = new List<DMSLibraryMsg>();
				lock (m_lock)
				{
					ret.AddRange(_SelectedMessages.Values);
					ret.Sort();
				}

				return ret;
			}
		}

		/// <summary>
		/// Rebuilt from the Selected flags on _Messages by UpdateSelected after every change; it is
		/// never edited directly.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, DMSLibraryMsg> _SelectedMessages
			= new ConcurrentDictionary<Guid, DMSLibraryMsg>();

		/// <summary>
		/// Guards _Messages and _SelectedMessages together so the list and the selected set are
		/// always seen in step.
		/// </summary>
		private readonly byte[] m_lock = new byte[0];

		/// <summary>
		///     Sets the Selected status of all of the indexed Messages to the
		///     specified value
		/// </summary>
		/// <param name="selected"></param>
		public void SelectAllMessages(bool selected)
		{
			lock (m_lock)
			{
				foreach (var m in _Messages) m.Selected = selected;
				UpdateSelected();
			}
		}

		/// <summary>
		///     Activates/Deactivates all of the messages carrying the specified tag
		/// </summary>
		public bool DoTagActivation(int tagId, string tagName, bool doActivate)
		{
			var changedSomething = false;
			lock (m_lock)
			{
				// A message matches when any tag has the given id or the given name, ignoring
				// case; untagged messages are skipped.
				foreach (var msg in _Messages.Where(m => m.Tags.Any()))
				{
					if (!msg.Tags.Any(t => t.Id == tagId || string.Equals(t.Name, tagName,
							StringComparison.CurrentCultureIgnoreCase))) continue;

					msg.Selected = doActivate;
					changedSomething = true;
				}

				// The selected set is rebuilt only when a message changed, and the return value
				// reports whether one did.
				if (changedSomething) UpdateSelected();
			}

			return changedSomething;
		}

		/// <summary>
		///     Retrieve whether the specified message is selected
		/// </summary>
		/// <param name="msgGuid"></param>
		/// <returns></returns>
		public bool IsMessageSelected(Guid msgGuid)
		{
			// Reads the concurrent dictionary without taking the lock, so the answer may be
			// slightly out of date during an update.
			return _SelectedMessages.ContainsKey(msgGuid);
		}

		/// <summary>
		///     Activate or deactivate the message on the library
		/// </summary>
		/// <param name="msgGuid"></param>
		/// <param name="doActivate"></param>
		/// <returns>False if the message guid was not found</returns>
		public bool ActivateMessage(Guid msgGuid, bool doActivate)
		{
			var ret = false;
			lock (m_lock)
			{
				// The inner lock on the same object re-enters and adds nothing, because Monitor
				// locks are reentrant.
				lock (m_lock)
				{
					foreach (var msg in _Messages)
					{
						if (msg.Id != msgGuid) continue;
						msg.Selected = doActivate;
						ret = true;
						break;
					}

					if (ret) UpdateSelected();
				}
			}

			return ret;
		}

		/// <summary>
		///     Update an existing message
		/// </summary>
		/// <param name="msg"></param>
		/// <returns></returns>
		public bool UpdateMessage(DMSLibraryMsg msg)
		{
			if (msg == null) throw new ArgumentNullException(nameof(msg));
			var ret = false;
			lock (m_lock)
			{
				// Only the first message with the same Id is changed; Tags are not copied from the
				// argument.
				foreach (var m in _Messages)
				{
					if (m.Id != msg.Id) continue;
					m.Selected = msg.Selected;
					m.Msg = msg.Msg;
					m.Name = msg.Name;
					m.Priority = msg.Priority;
					m.Rank = msg.Rank;
					ret = true;
					break;
				}

				if (ret) UpdateSelected();
			}

			return ret;
		}

		/// <summary>
		///     Select/deselect the specified message
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="selected"></param>
		public void SelectMessage(DMSLibraryMsg msg, bool selected)
		{
			if (msg == null) throw new ArgumentNullException(nameof(msg));
			lock (m_lock)
			{
				foreach (var m in _Messages)
					if (m.Id == msg.Id)
					{
						m.Selected = selected;
						break;
					}

				// The selected set is rebuilt even when no message matched the Id.
				UpdateSelected();
			}
		}

		private void UpdateSelected()
		{
			// With duplicate Ids, TryAdd keeps the first selected message in list order.
			_SelectedMessages.Clear();
			foreach (var m in _Messages)
				if (m.Selected)
					_SelectedMessages.TryAdd(m.Id, m);
		}

		/// <summary>
		///     Get the message from the library with the specified message
		///     id
		/// </summary>
		/// <param name="msgId"></param>
		/// <returns></returns>
		public DMSLibraryMsg GetMessage(Guid msgId)
		{
			DMSLibraryMsg ret = null;
			lock (m_lock)
			{
				foreach (var m in _Messages)
					if (m.Id == msgId)
					{
						ret = m;
						break;
					}
			}

			return ret;
		}

		/// <summary>
		///     Return a list of messages in this library
		/// </summary>
		/// <returns></returns>
		public List<DMSLibraryMsg> GetMessages()
		{
			var ret = new List<DMSLibraryMsg>();
			lock (m_lock)
			{
				ret.AddRange(_Messages);
			}

			return ret;
		}

		/// <summary>
		///     Update the entire library
		/// </summary>
		/// <param name="messages">The messages to update with</param>
		/// <param name="isStartup"></param>
		public void Update(IEnumerable<DMSLibraryMsg> messages, bool isStartup = false)
		{
			lock (m_lock)
			{
				// The incoming Selected flags are used only at startup; otherwise selection is
				// carried over by Id from before the update.
				_Messages.Clear();
				_Messages.AddRange(messages);
				_Messages.Sort();
				if (!isStartup)
				{
					foreach (var m in _Messages)
					{
						var found = false;
						// Reads the old selected set, which UpdateSelected has not yet rebuilt
						// from the new list.
						foreach (var msg in _SelectedMessages.Values)
						{
							if (msg.Id != m.Id) continue;
							found = true;
							break;
						}

						if (found)
						{
							m.Selected = true;
						}
						else
						{
							m.Selected = false;
						}
					}
				}

				UpdateSelected();
			}
		}

		/// <summary>
		///     Add a message to the library
		/// </summary>
		/// <param name="msg"></param>
		public void AddMessage(DMSLibraryMsg msg)
		{
			lock (m_lock)
			{
				// Duplicate Ids are not rejected.
				_Messages.Add(msg);
				_Messages.Sort();

				UpdateSelected();
			}
		}
	}

}
