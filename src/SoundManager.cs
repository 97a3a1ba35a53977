/*
 * Keeps one persistent sound player that tracks which audio sources are playing. Play and Stop
 * keep the active list current, and they do nothing on a standalone server. A coroutine started in
 * Start drops stopped sources every updateActiveInterval seconds, stops them all while muted, and
 * switches the lobby music by level and readiness. Update eases the pitch of active sources during
 * bullet time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour
{
	
	private static readonly JCsLogger log = new JCsLogger(typeof(SoundManager));

	private static SoundManager instance = null;
	public static SoundManager Instance
	{
		get
		{
			return instance;
		}
	}
	
	public bool mute = false;
	public float musicVolume = 1f;
	public AudioSource[] audioSources;
	public AudioSource lobbyLoop;
	public AudioSource lobbyLoopWhilePlaying;
	public AudioSource userLoggedIn;
	public AudioSource userLoggedOut;
	public AudioSource chatMsgArrived;
	public float updateActiveInterval = 0.3f;
	
	private List<AudioSource> allAudioSources = new List<AudioSource>();
	
	/// <summary>
	/// Only these sources get pitch changes and mute stops; sources already playing at Awake are
	/// added there.
	/// </summary>
	private List<AudioSource> activeAudioSources = new List<AudioSource>();

	void Awake()
	{
		// Singleton
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
	
		DontDestroyOnLoad(gameObject);
		
		allAudioSources.Add (lobbyLoop);
		allAudioSources.Add (lobbyLoopWhilePlaying);
		allAudioSources.Add (userLoggedIn);
		allAudioSources.Add (userLoggedOut);
		allAudioSources.Add (chatMsgArrived);
		
		foreach(AudioSource source in audioSources)
		{
			allAudioSources.Add (source);
			
			if (source.isPlaying)
			{
				// Try to accomplish high performance by iterating only active audio sources
				activeAudioSources.Add (source);
			}
		}
	}

	void Start ()
	{
		StartCoroutine (UpdateActiveAudioSources());
	}
	
	void Update ()
	{
		if(LevelStatus.Instance != null && LevelStatus.Instance.IsBulletTime && Time.timeScale > LevelStatus.Instance.bulletTimeScale)
		{	
			foreach (AudioSource source in activeAudioSources)
			{
				if(source != null)
				{
					// Halves the slowdown: a timeScale of 0.5 gives pitch 0.75.
					source.pitch = 1 - (1 - Time.timeScale) / 2;
				}
			}
		}
	}
	
	public IEnumerator UpdateActiveAudioSources()
	{
		while (true)
		{
			// Stopped sources are gathered first and removed afterwards, because removing from
			// activeAudioSources inside its own foreach would throw.
			var stoppedAudioSources = new List<AudioSource>();
			
			foreach (AudioSource source in activeAudioSources)
			{
				if (source != null)
				{
	                // Remove if stopped
	                if(mute)
						source.Stop ();
					if (!source.isPlaying)
						stoppedAudioSources.Add (source);
	            }
			}
			
			foreach (AudioSource source in stoppedAudioSources)
			{
				activeAudioSources.Remove (source);
			}

			CheckLobbyBackgroundSound();
	
			// Wait
	        yield return new WaitForSeconds (updateActiveInterval);
		}
	}
	
	private void CheckLobbyBackgroundSound ()
	{
		// Any level past index 0 stops both lobby loops.
		if (Application.loadedLevel > 0)
		{
			if (lobbyLoopWhilePlaying.isPlaying || lobbyLoop.isPlaying)
			{
				Stop (lobbyLoop);
				Stop (lobbyLoopWhilePlaying);
			}
		}
		else
		{
			if (MainConfig.Instance.IsServerReady || !GameData.Instance.IsNetworkActive)
			{
				// Not ingame and claiming to be ready
				if (lobbyLoopWhilePlaying.isPlaying || !lobbyLoop.isPlaying)
				{
					Play (lobbyLoop);
					Stop (lobbyLoopWhilePlaying);
				}
			}
			else
			{
				// Not ingame and not ready
				if (!lobbyLoopWhilePlaying.isPlaying || lobbyLoop.isPlaying)
				{
					Play (lobbyLoopWhilePlaying);
					Stop (lobbyLoop);
				}
			}
		}
	}
	
    public void Play (AudioSource sound)
    {
		if(!GameData.Instance.IsStandaloneServer)
		{
			// While muted nothing starts, but Stop below still works.
			if (!mute)
			{
	            sound.Play ();
	            if (!activeAudioSources.Contains (sound))
	            {
	            	activeAudioSources.Add (sound);
	            }
	        }
        }
    }

    public void Stop (AudioSource sound)
    {
		if (!GameData.Instance.IsStandaloneServer)
		{
            sound.Stop ();
            if (activeAudioSources.Contains (sound))
            {
                activeAudioSources.Remove (sound);
            }
        }
    }
}
