using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using MelriLor.Core;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;

namespace MelriLor.Store
{
	/// <summary>
	/// This class is required as StoreManager is initialised in LoginState before remote configs have been downloaded.
	/// It retrieves product catalogue data and store data from remote config resources rather than packaged resources.
	/// This means configuration can be updated between releases if required or can be used to deploy configuration for 
	/// launch when the price categories are about to change.
	/// </summary>
	[RequireComponent(typeof(PCubedManager))]
	public class ProductCatalogueConfig : Singleton<ProductCatalogueConfig>, IProductCatalogueDownloader
	{
		public static string ProductCatalogueResourceName = "GameData";

		public bool UpdateRemoteConfigs = true;

		private PCubedManager m_pcubed;
		private RemoteConfigService m_remoteConfigService;
		
		void Start()
		{
			AdvertisingManager.mLog("ProductCatalogueConfig-start");
			m_pcubed = GetComponent<PCubedManager>();
			// Download relies on m_remoteConfigService, which is only assigned in OnPCubedReadyStateChanged, so
			// it must not run before this handler has fired.
			m_pcubed.ReadyStateChanged += OnPCubedReadyStateChanged;
		}

		/// <summary>
		/// Download may be called multiple times, for example if the network goes offline
		/// and then comes back online.
		/// </summary>
		public IEnumerator Download()
		{
			// With remote updates off, no request is made and the catalogue loads from whatever
			// resource the service already holds.
			if (UpdateRemoteConfigs)
			{
				// Check whether configs have to be refreshed from the server
				bool refreshServerConfig = false;
				// A forced refresh is requested only when nothing has come from the server yet or
				// the GameData resource is absent; otherwise the cached config may be reused.
				if (!m_remoteConfigService.ConfigLoadedFromServer)
				{
					// No configs have been downloaded from the server.
					refreshServerConfig = true;
				}
				else
				{
					// Refresh config when catalogue config does not exist
					RemoteConfigResource gameDataResource = m_remoteConfigService.GetResource(ProductCatalogueResourceName);
					if (gameDataResource == null)
					{
						refreshServerConfig = true;
					}
				}
				
				// Retries without limit, so the coroutine never reaches LoadCatalogueFromResource
				// while requests keep failing.
				while (true)
				{
					AsyncPCubedOperation<bool> requestLatestConfig = m_remoteConfigService.RequestLatestConfig(refreshServerConfig, null);

					// Polls once per frame until the asynchronous request finishes.
					while (!requestLatestConfig.IsComplete) 
					{
						yield return null;
					}

					if (requestLatestConfig.IsSuccessful)
					{
						break;
					}

					// delay for 5 seconds before trying again
					yield return new WaitForSeconds(5.0f);
				}
			}
			// Runs after a successful request, or at once when UpdateRemoteConfigs is false; a
			// missing or unparsable "catalogue" entry still reaches Load as null.
			LoadCatalogueFromResource();
		}
		
		// +------------------------------------------------------------+
		// | LoadCatalogueFromResource                                  |
		// | no params                                                  |
		// | void return                                                |
		// +------------------------------------------------------------+
		void LoadCatalogueFromResource()
		{
			// Load the game catalogue from remote config.
			// If no remote configuration is available then default bundled catalogue
			// data will be loaded from the Resources folder.
			Dictionary<string, object> catalogue = null;
			RemoteConfigResource gameDataResource = m_remoteConfigService.GetResource(ProductCatalogueResourceName);
			if (gameDataResource != null)
			{
				string catalogueJSON = gameDataResource.GetResourceValue("catalogue", string.Empty);
				// Deserialise into dictionary of key value pairs
				if (!string.IsNullOrEmpty(catalogueJSON))
				{
					object deserialized = Json.Deserialize(catalogueJSON);
					if (deserialized != null)
					{
						// A JSON array or scalar fails the cast and leaves catalogue null, which
						// selects the bundled default data.
						catalogue = deserialized as Dictionary<string, object>;
					}
				}
			}
			// Pass product catalogue information into store manager, if null is passed in then default product catalogue data will be loaded.
			Singleton<StoreManager>.Instance.Catalogue.Load(catalogue);
		}
		
		// +------OnPCubedReadyStateChanged------------------------------+
		// | Called when the PCubed ready state changes                  |
		// +------------------------------------------------------------+
		void OnPCubedReadyStateChanged(PCubedManager pcubed, bool ready)
		{
			// Store the production store configurations
			m_remoteConfigService = m_pcubed.GetService<RemoteConfigService>();
			// Flag inside Store Manager to wait for asynchronous process
			if (m_remoteConfigService != null)
			{
				// Registering as the downloader is skipped when the store manager has no catalogue
				// yet.
				if (Singleton<StoreManager>.Instance.Catalogue != null)
				{
					AdvertisingManager.mLog("ProductCatalogueConfig-download");
					Singleton<StoreManager>.Instance.Catalogue.Downloader = this;
				}
			}
		}
	}
}
