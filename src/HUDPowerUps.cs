/*
 * Draws an icon and a count for each power-up the local player holds, and draws nothing while the
 * player is dead or the level disables the HUD. OnGUI maps each available type to a fixed grid
 * slot and icon. RenderPowerUpType turns that slot into screen pixels and draws the icon with a
 * digit texture on top.
 */
using UnityEngine;


public class HUDPowerUps : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public Texture2D   textureDropWall;
    public Texture2D   textureJump;
    public Texture2D   textureShoot;
    public Texture2D   textureMap;
    public Texture2D   textureSpeedUp;
    public Texture2D   textureSlowDown;
    public Texture2D   textureSmoke;
    public Texture2D   textureSloMo;
	
	public Texture2D[] numbers = new Texture2D[10];
	
	public void OnGUI()
	{
		if(! GameData.Instance.PlayerSelfData.IsAlive || LevelStatus.Instance.disableHUD)
		    return;

        PlayerData playerData = GameData.Instance.PlayerSelfData;
		
		// AvailablePowerUps returns only types with a positive count, so empty slots are never
		// drawn.
		foreach(PowerUp.PowerUpType type in playerData.AvailablePowerUps)
		{
			switch(type)
			{
            case PowerUp.PowerUpType.DropWall:
                RenderPowerUpType(playerData, type, 4.5f, 0, textureDropWall);
                break;
            case PowerUp.PowerUpType.Jump:
                RenderPowerUpType(playerData, type, 3f, 0, textureJump);
                break;
            case PowerUp.PowerUpType.ShootWall:
                RenderPowerUpType(playerData, type, 1.5f, 0, textureShoot);
                break;
			case PowerUp.PowerUpType.Map:
				// The map icon is hidden while the map camera object is active.
				if(!LevelStatus.Instance.cameraMap.gameObject.active)
					RenderPowerUpType(playerData, type, 0, 0, textureMap);
				break;
			case PowerUp.PowerUpType.SpeedUp:
                RenderPowerUpType(playerData, type, 0, 2f, textureSpeedUp);
				break;
			case PowerUp.PowerUpType.SlowDown:
                RenderPowerUpType(playerData, type, 0, 3.5f, textureSlowDown);
				break;
            case PowerUp.PowerUpType.Smoke:
                RenderPowerUpType(playerData, type, 0, 5, textureSmoke);
                break;
            case PowerUp.PowerUpType.SloMo:
                RenderPowerUpType(playerData, type, 0, 6.5f, textureSloMo);
                break;
            }
        }
    }
	
	private void RenderPowerUpType(PlayerData playerData, PowerUp.PowerUpType type, float xIndex, float yIndex, Texture2D img)
	{	
		// An xIndex of zero pins the group 120 px from the right edge. Otherwise slots step left
		// in eighths of the screen width: on an 800 px wide screen, xIndex 1.5 gives 800 - 128 -
		// 150 = 522. Rows step down in eighths of the height.
		float margin = (xIndex == 0) ? Screen.width-120 : Screen.width-64-64-xIndex*(Screen.width)/8;			
        float posY = (yIndex*(Screen.height))/8;
		
		// Clamping keeps the index within the ten digit textures, so counts above nine show as 9.
		int powerUpCount = Mathf.Clamp(playerData.PowerUpCount(type), 0, 9);

        Rect groupRect = new Rect(margin, posY, 128, 64);
        GUI.BeginGroup(groupRect);
		
		Rect iconRect = new Rect(0,0,128,64);		
		GUI.Label(iconRect, img);
		
		Rect textRect = new Rect(0, 0, 64, 32);
		GUI.Label(textRect, numbers[powerUpCount]);
		
		GUI.EndGroup();
	}
}
