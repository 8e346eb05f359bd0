using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
	public class RemoteConfigResource
	{
		public enum ResourceState
		{
			NotInitialised,
			LoadedOffline,
			LoadedOnline
		}

		public enum PayloadState
		{
			None,
			Pending,
			Error,
			Downloaded
		}

		private ResourceState m_resourceState;

		private string m_name = string.Empty;

		private string m_version = string.Empty;

		private Dictionary<string, string> m_kvpData = new Dictionary<string, string>();

		private PayloadDescription m_payloadDescription;

		public string Name => m_name;

		public string Version => m_version;

		public ResourceState State => m_resourceState;

		/// <summary>
		/// Pending covers both a described payload that has not been requested yet and a download
		/// in flight. An error string takes precedence over isDone.
		/// </summary>
		public PayloadState PayloadLoadedState
		{
			get
			{
				if (PayloadDescription != null)
				{
					if (Payload != null)
					{
						if (!string.IsNullOrEmpty(Payload.error))
						{
							return PayloadState.Error;
						}
						return Payload.isDone ? PayloadState.Downloaded : PayloadState.Pending;
					}
					return PayloadState.Pending;
				}
				return PayloadState.None;
			}
		}

		public Dictionary<string, string> ResourceData => m_kvpData;

		public PayloadDescription PayloadDescription => m_payloadDescription;

		public UnityEngine.WWW Payload
		{
			get;
			private set;
		}

		public string GetResourceValue(string key, string defaultSetting)
		{
			if (!m_kvpData.TryGetValue(key, out string value))
			{
				value = defaultSetting;
			}
			return value;
		}

		public void DownloadPayload(bool force, System.Action<object, UnityEngine.WWW> onDownloadFinished)
		{
			// Without force, a download starts only for a described payload that was never
			// requested or that failed; one that is in progress or finished is left alone.
			if (force || (PayloadDescription != null && (Payload == null || !string.IsNullOrEmpty(Payload.error))))
			{
				Payload = CoreObjectManager.Downloader.DownloadPayload(PayloadDescription, this, onDownloadFinished);
			}
		}

		public bool LoadFromDataTree(IDictionary<string, object> dataTree, bool online)
		{
			// Name and version are both required. If either is missing, the method returns false
			// before anything on the resource changes.
			if (!Helpers.TryGetTypedValue(dataTree, "resource_version", out string version) || !Helpers.TryGetTypedValue(dataTree, "resource_name", out string name))
			{
				return false;
			}
			m_version = version;
			m_name = name;
			// A missing key_values node keeps the previous pairs; a present one replaces them and
			// drops any value that is not a string.
			if (Helpers.TryGetTypedValue(dataTree, "key_values", out IDictionary<string, object> keyValues))
			{
				m_kvpData.Clear();
				foreach (KeyValuePair<string, object> item in keyValues)
				{
					if (item.Value is string)
					{
						m_kvpData.Add(item.Key, item.Value as string);
					}
				}
			}
			m_resourceState = ((!online) ? ResourceState.LoadedOffline : ResourceState.LoadedOnline);
			if (Helpers.TryGetTypedValue(dataTree, "payload", null, out IDictionary<string, object> payloadNode))
			{
				PayloadDescription payloadDescription = PayloadDescription.CreateFromDataTree(payloadNode);
				// A new description replaces the old one and drops the download only when its hash
				// or CRC differs, so reloading the same payload keeps a finished download.
				if (m_payloadDescription == null || m_payloadDescription.Hash != payloadDescription.Hash || m_payloadDescription.CRC != payloadDescription.CRC)
				{
					m_payloadDescription = payloadDescription;
					Payload = null;
				}
			}
			else
			{
				// A tree without a payload node clears both the description and any download.
				m_payloadDescription = null;
				Payload = null;
			}
			return true;
		}

		public Dictionary<string, object> ToDataTree()
		{
			Dictionary<string, object> kvpTree = new Dictionary<string, object>();
			foreach (KeyValuePair<string, string> item in m_kvpData)
			{
				kvpTree[item.Key] = item.Value;
			}
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("resource_name", Name);
			dictionary.Add("resource_version", Version);
			dictionary.Add("key_values", kvpTree);
			if (m_payloadDescription != null)
			{
				dictionary["payload"] = m_payloadDescription.ToDataTree();
			}
			return dictionary;
		}

		public override string ToString()
		{
			return $"[RemoteConfigResource: Name={Name}, Version={Version}, State={State}, ResourceData={MelriLor.Core.JSON.Serialise(ResourceData, do_pretty_print: false, is_nested: false)}, PayloadDescription={PayloadDescription}]";
		}
	}
}
