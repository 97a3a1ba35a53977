/*
 * Lets a wall piece stand for a set time, then sink and destroy itself. A start method runs a
 * coroutine that waits, then calls RemoveImmediately, which lets Update lower the wall until it
 * passes minY. RPCDestroyMe then removes the wall from its owner and destroys it. A standalone
 * server also sends both steps to the other peers by RPC. An offline game runs them locally, and a
 * networked client waits for the server's call.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(NetworkView))]
public class WallTimer : MonoBehaviour
{
	public MoveCycleDigitally owner;
	public PlayerData ownerPlayer;

	public float waitTimeSeconds = 30;
	public float waitTimeSecondsImmediate = 3;
	public float finalDisappearVelocity = -10;
	public float minY = -10;

	public float disappearVelocity;
	public float damp = 2;

	private Transform    myTransform;
	
	private bool         waiting = true;
	
	void Awake()
	{
		myTransform = transform;
	}

	void Update()
	{
		if(waiting)
		{
			enabled = false;
			return;
		}
				
		// The sinking speed eases toward finalDisappearVelocity: starting from 0 with damp 2 and a
		// 0.02 s frame, it becomes -0.4, which moves the wall 0.008 down.
		disappearVelocity = Mathf.Lerp(disappearVelocity, finalDisappearVelocity, damp*Time.deltaTime );

		float translateAmount = disappearVelocity * Time.deltaTime;
		myTransform.Translate(0f ,translateAmount ,0f );

		if( myTransform.position.y < minY)
		{			
			if(GameData.Instance.IsStandaloneServer)
			{
				if(networkView != null)
				{
					networkView.RPC("RPCDestroyMe",RPCMode.Others);
				}
				RPCDestroyMe();
			}
			else if(!GameData.Instance.IsNetworkActive || networkView == null)
			{
				RPCDestroyMe();
			}
		}
	}
	
	[RPC]
	public void RPCDestroyMe()
	{
		waiting = true;
		enabled = false;
		owner.RemoveWallObject(this);
		Destroy(gameObject);		
	}
	
	public void StartTimer()
	{
		StartCoroutine(StartCoRoutineTimer(waitTimeSeconds));
	}
	
	
	public void StartTimerAfterExplosion()
	{
		StartCoroutine(StartCoRoutineTimer(waitTimeSecondsImmediate));
	}
	
	IEnumerator StartCoRoutineTimer(float waitingTimeInSeconds)
	{
		waiting = true;
		// Disabling the component does not stop this coroutine, so Update stays idle through the
		// wait.
		enabled = false;
		yield return new WaitForSeconds(waitingTimeInSeconds);
		if(GameData.Instance.IsStandaloneServer)
		{
			networkView.RPC("RemoveImmediately",RPCMode.Others);
			RemoveImmediately();
		}
		else if(!GameData.Instance.IsNetworkActive || networkView == null)
		{
			RemoveImmediately();
		}
	}
	
	[RPC]
	public void RemoveImmediately()
	{
		waiting = false;
		enabled = true;
	}
}
