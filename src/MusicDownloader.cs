using UnityEngine;
using System.Collections;
using Fabric;

public class MusicDownloader : MonoBehaviour 
{
	/// <summary>
	/// Name of the Fabric group that holds the in-game music; each child group's name is added to
	/// it after an underscore.
	/// </summary>
	public static readonly string FabricIngameMusicGroupPath = "FabricAudio_Music_Music_IngameMusic";

	/// <summary>
	/// The download is tried only once per object lifetime, and only on the first map load while on
	/// Wi-Fi.
	/// </summary>
	private bool m_hasTried;

	private void Start()
	{
		EventManager.Connect(Events.GameManagerSceneLoaded,OnSceneLoaded);

		// Called directly because the first scene load may already be over by the time Start
		// connects.
		OnSceneLoaded();
	}
	
	private void OnDestroy()
	{
		EventManager.Disconnect(Events.GameManagerSceneLoaded,OnSceneLoaded);
	}
	
	void OnSceneLoaded()
	{
		if(Application.loadedLevelName == SingletonMonoBehaviour<GameManager>.Instance.MAP_SCENE_NAME && !m_hasTried)
		{
			if(Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
			{
				// We are on wifi, we can download & try load the file
				m_hasTried = true;

				// Get the ingame music fabric group
				Fabric.Component fabricIngameMusicGroup = FabricManager.Instance.GetComponentByName(FabricIngameMusicGroupPath);

				foreach(Transform child in fabricIngameMusicGroup.transform)
				{
					if(child.GetComponent<GroupComponent>() &&
				   	   !child.gameObject.activeSelf)
					{
						// Group component ( Not already downloaded/initialised )
						StartCoroutine(DownloadFabricGroup(FabricIngameMusicGroupPath + "_" + child.gameObject.name));
					}
				}
			}
		}
	}

	/// <summary>
	/// Downloads every audio file in one group one at a time, and turns on and unmutes the group
	/// only when all of them resolve.
	/// </summary>
	IEnumerator DownloadFabricGroup(string fabricGroupPath)
	{
		// Get the fabric music group ( holds child fab of the music files to be downloaded )
		Fabric.Component fabricGroup = FabricManager.Instance.GetComponentByName(fabricGroupPath);

		// Get all the files that need to be downloaded ( path to audio )
		WwwAudioComponent[] downloadedComponents = fabricGroup.GetComponentsInChildren<WwwAudioComponent>(true);

		bool areAllFilesLoaded = true;

		foreach(WwwAudioComponent component in downloadedComponents)
		{
			WwwAudioComponent wwwMusic = component;
			bool isLoadingComplete = false;

			// Actual download of the files	
			AssetDownloader.Instance.LoadFile(wwwMusic.gameObject.name + (DeviceInfo.ActiveDeviceFamily == DeviceFamily.Android ? ".mp3":".ogg"),
			  	                              	(res,name,paths) => 
			   										{
														isLoadingComplete = true;

														string relativeFilePath = null;
														// Inform / redirect to local file
														if(res)
														{
															relativeFilePath = paths[0].Replace("\\","/");
														}
														else
														{
															// Check the cache and decide		
															relativeFilePath = Hatch.ServiceAssets.Get(name);
														}

														if(!string.IsNullOrEmpty(relativeFilePath))
														{
															wwwMusic.AudioClipReference = "file:///" + relativeFilePath;

															wwwMusic._audioType = DeviceInfo.ActiveDeviceFamily == DeviceFamily.Android ? AudioType.MPEG : AudioType.OGGVORBIS;

															wwwMusic._isStreaming = true;

															wwwMusic.Initialise(wwwMusic.ParentComponent,false);
														}
														else
														{
															areAllFilesLoaded = false;
														}
													});

			// Waiting until the file has been downloaded
			while(!isLoadingComplete)
			{
				yield return null;
			}
			
			if(!areAllFilesLoaded)
			{
				// After one file fails, the rest are skipped and the group stays inactive, so it
				// will be picked up again on another attempt.
				break;	
			}
		}

		// Initialize the fabric group
		if(areAllFilesLoaded)
		{
			fabricGroup.gameObject.SetActive(true);
			fabricGroup.Mute = false;
		}
	}
}
