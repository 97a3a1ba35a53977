/*
 * Runs a networked chat window that keeps the last twenty messages, draws them with per-type
 * colours, and sends messages to other peers by RPC. Local sends and RPC calls both end in
 * ApplyGlobalChatText, which appends an entry and scrolls to the bottom. GlobalChatWindow draws
 * the list and the input field each GUI pass. Update, FocusControl and GlobalChatWindow share the
 * focus flags: a request set in one call is applied, or cleared, in a later one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(NetworkView))]
public partial class SimpleChat : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake; later copies destroy their own GameObject, so this keeps pointing at
	/// the first instance.
	/// </summary>
	public static SimpleChat instance = null;
	
	private static readonly JCsLogger log = new JCsLogger(typeof(SimpleChat));

    public static SimpleChat Instance
    {
        get { return instance; }
    }
	
	/// <summary>
	/// When in game with a living player, the letter hotkeys send canned messages and the text
	/// field is replaced by a hint; otherwise Return opens the chat.
	/// </summary>
	public bool IsHotkeyMode
	{
		get
		{
			return MainConfig.isInGame && GameData.Instance.PlayerSelfData.IsAlive;
		}
	}
	
	/// <summary>
	/// Colour ramp for messages from others: startColor to maxColor over flashUp seconds, then to
	/// finalColor over flashDown seconds.
	/// </summary>
	public Color startColor;
	public Color maxColor;
	public Color finalColor;	
	
	public Color selfColor;
	public Color networkColor;
	public Color gameColor;
	
	public float flashUp;
	public float flashDown;
	
	public Transform mainConfiguration;
	public GUISkin skin;
	public bool showChat = false;
	
	private string inputField = "";
	/// <summary>
	/// Holds ChatEntry objects, oldest first, capped at 20 by ApplyGlobalChatText.
	/// </summary>
	private IList entries = new ArrayList();
	
	private Vector2 scrollPosition;
	private Rect window;
	
	private MainConfig MainConfig;
	
	private const int CHAT_OTHER = 0;
	private const int CHAT_SELF = 1;
	
	private const int NETWORK_MSG = 2;
	private const int GAME_MSG = 3;
	
	private bool isResizing = false;
	/// <summary>
	/// Asks GlobalChatWindow to focus the input field on its next pass, after the field has been
	/// created.
	/// </summary>
	private bool doFocusControl = false;
	/// <summary>
	/// Set when Return is pressed on an empty field so the window gives up focus; Update clears it
	/// once per frame.
	/// </summary>
	private bool unFocusControl = false;
	private bool hasFocus = false;
	
    #region Unity message handling	
	
	void Awake()
	{
		log.DebugFormat("{0}.Awake()", gameObject.name);
		
		// Singleton
		if (instance != null && instance != this) {
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
		
		// Needs the MainConfig component on mainConfiguration; every send reads the player name
		// from it.
		this.MainConfig = (MainConfig) mainConfiguration.GetComponent(typeof(MainConfig));
		
		log.DebugFormat("{0}.Awake() finished", gameObject.name);
	}
	
	void Start () 
	{
		// Puts this view's RPCs in the chat group the network manager reports.
		networkView.group = NetworkManager.Instance.CurrentChatGroup;
	}
	
	void Update ()
	{	
		if(GameData.Instance.IsNetworkActive)
		{
			if(IsHotkeyMode && showChat == true)
			{
				// Hotkeys only work while the chat is shown.
				if(Input.GetKeyDown("o")) SendChatMessage("Team divide!");
				if(Input.GetKeyDown("p")) SendChatMessage("Team gather!");
				if(Input.GetKeyDown("k")) SendChatMessage("Harr harr, we won!");
				if(Input.GetKeyDown("l")) SendChatMessage("OH NOOO!");
			}
			else if(!IsHotkeyMode)
			{
				if (Input.GetKeyDown ("return"))
				{
					showChat = true;
					FocusControl();
				}
			}
		}
				
		// Das muss hier gesetzt bleiben
		unFocusControl = false;
	}
	
	#endregion
	
	/// <summary>
	/// Also empties the history, so reopening starts with no messages.
	/// </summary>
	public void CloseChatWindow()
	{
		showChat = false;
		inputField = "";
		entries = new ArrayList();
	}
	
	public void FocusControl()
	{
		doFocusControl = true;
		hasFocus = true;
	}
	
	public void GlobalChatWindow (int id)
	{
		scrollPosition = GUILayout.BeginScrollView (scrollPosition);
		
		// One style is reused for every entry, so each case sets its colour before the label is
		// drawn.
		GUIStyle otherMsgStyle = new GUIStyle(GUI.skin.label);
		otherMsgStyle.wordWrap = true;
		
		GUIStyle inputStyle = new GUIStyle(GUI.skin.textField);
		inputStyle.wordWrap = true;
		
		GUIContent content = null;
	
		foreach(ChatEntry ce in entries) 
		{
			switch(ce.type)
			{
			case CHAT_SELF:
				otherMsgStyle.normal.textColor = selfColor;
				content = new GUIContent(string.Format("You: {0}", ce.text));
				break;
				
			case CHAT_OTHER:
				if(!ce.isSteady)
				{
					float timeSinceReceived = Time.realtimeSinceStartup - ce.receiveTime;
					
					if(timeSinceReceived < flashUp)
					{
						// With flashUp 0.5, a message 0.25 s old gets blendUp 0.5, halfway between
						// startColor and maxColor.
						float blendUp = timeSinceReceived / flashUp;
						otherMsgStyle.normal.textColor = new Color(startColor.r * (1-blendUp) + maxColor.r * blendUp,
						                                 startColor.g * (1-blendUp) + maxColor.g * blendUp,
						                                 startColor.b * (1-blendUp) + maxColor.b * blendUp,
						                                 startColor.a * (1-blendUp) + maxColor.a * blendUp);
					}
					else if (timeSinceReceived < flashUp + flashDown)
					{
						// With flashUp 0.5 and flashDown 1, a message 1.0 s old gets blendDown
						// 0.5, halfway from maxColor to finalColor.
						float blendDown = (timeSinceReceived - flashUp) / (flashDown);
						otherMsgStyle.normal.textColor = new Color(maxColor.r * (1-blendDown) + finalColor.r * blendDown,
						                                 maxColor.g * (1-blendDown) + finalColor.g * blendDown,
						                                 maxColor.b * (1-blendDown) + finalColor.b * blendDown,
						                                 maxColor.a * (1-blendDown) + finalColor.a * blendDown);
					}
					else
					{
						// Past the whole ramp the entry is marked steady, and from then on it is
						// drawn with finalColor directly.
						ce.isSteady = true;
					}
				}
				else
				{
					otherMsgStyle.normal.textColor = finalColor;
				}
				
				content = new GUIContent(string.Format("{0}: {1}", ce.sender, ce.text));
				break;
				
			case NETWORK_MSG:
				otherMsgStyle.normal.textColor = networkColor;
				content = new GUIContent(string.Format("NETWORK: {0}",ce.text));
				break;
				
			case GAME_MSG:
				otherMsgStyle.normal.textColor = gameColor;
				content = new GUIContent(string.Format("{0}",ce.text));
				break;
			}
			
			GUILayout.Label (content, otherMsgStyle);
		}

		GUILayout.FlexibleSpace();
		GUILayout.EndScrollView ();
		
		if(IsHotkeyMode)
		{
			GUILayout.Label("[o] Team divide!, [p] Team gather!");
			GUILayout.Label("[k] Harr harr, we won!, [L] OH NOOO!");
			
		}
		else
		{
			if (Event.current.type == EventType.KeyDown)
			{
				hasFocus = true;
				
				if (Event.current.keyCode == KeyCode.Return) 
				{
					// Non-empty input is sent and the field is refocused for the next message;
					// empty input closes focus instead.
					if (inputField.Length > 0)
					{
						SendChatMessage(inputField);
						inputField = "";
						doFocusControl = true;
					}
					else
					{
						doFocusControl = false;
						hasFocus = false;
						unFocusControl = true;
					}
				}
				
				// An oversized value that the scroll view clamps, which scrolls it to the bottom.
				scrollPosition.y = 1000000.0f;
			}
			
			// The name must be set right before the TextField so that GUI.FocusControl below can
			// find it.
			GUI.SetNextControlName("Chat input field");
			inputField = GUILayout.TextField(inputField, inputStyle);
			
			if(doFocusControl)
			{
				GUI.FocusControl("Chat input field");
				doFocusControl = false;
				hasFocus = true;
			}
		}
		
		HandleDragOrResize();
		
		if(unFocusControl)
		{
			hasFocus = false;
			GUI.UnfocusWindow ();
		}
	}
	
	private void SendChatMessage(string str)
	{
		// Shows the message locally as the player's own line; the other peers receive it as
		// CHAT_OTHER with the same sender name.
		ApplyGlobalChatText (str, CHAT_SELF, MainConfig.PlayerSelfData.PlayerName);
		
        if(Network.isClient || Network.isServer)
        {
            networkView.RPC ("ApplyGlobalChatText", RPCMode.Others, str, CHAT_OTHER, MainConfig.PlayerSelfData.PlayerName);
        }
	}
	
	public void SendNetworkMessage(string player, string msg)
	{
		// The local copy reads "YOU …" while the peers get the given player name in front of msg.
		ApplyGlobalChatText (string.Format("YOU {0}", msg), NETWORK_MSG, MainConfig.PlayerSelfData.PlayerName);
		
        if(Network.isClient || Network.isServer)
        {
            networkView.RPC ("ApplyGlobalChatText", RPCMode.Others, string.Format("{0} {1}", player, msg), NETWORK_MSG, MainConfig.PlayerSelfData.PlayerName);
        }
	}
	
	public void SendGameMessage(string msg)
	{
		ApplyGlobalChatText (msg, GAME_MSG, MainConfig.PlayerSelfData.PlayerName);
		
        if(Network.isClient || Network.isServer)
        {
            networkView.RPC ("ApplyGlobalChatText", RPCMode.Others, msg, GAME_MSG, MainConfig.PlayerSelfData.PlayerName);
        }
	}

	[RPC]
	public void ApplyGlobalChatText (string str, int type, string senderName)
	{
		log.DebugFormat("RPC-Call started: ApplyGlobalChatText(str={0}, type={1}, senderName={2})", str, type, senderName);
		
		ChatEntry ce = new ChatEntry();
		ce.sender = senderName;
		ce.text = str;
		
		ce.type = type;
		ce.receiveTime = Time.realtimeSinceStartup;
		
		if (ce.type == CHAT_OTHER)
			SoundManager.Instance.Play (SoundManager.Instance.chatMsgArrived);
		
		entries.Add (ce);
	
		// Adding first and then dropping index 0 keeps the newest 20 entries.
		if(entries.Count > 20)
		{
			entries.RemoveAt(0);
		}
		
		scrollPosition.y = 1000000.0f;
		log.DebugFormat("RPC-Call finished: ApplyGlobalChatText(str={0}, type={1}, senderName={2})", str, type, senderName);
	}

	private class ChatEntry
	{
		public string sender = "";
		public string text = "";
		/// <summary>
		/// Defaults to CHAT_SELF, but ApplyGlobalChatText always sets it.
		/// </summary>
		public int type = CHAT_SELF;
		public float receiveTime;
		/// <summary>
		/// False until the colour ramp finishes.
		/// </summary>
		public bool isSteady;
	}
}
