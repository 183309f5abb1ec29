/*
 * Sets up a networked player object once, at Start, according to ownership, using the
 * isLocalPlayer flag read from the sibling PlayerController. The local player is tagged "Player"
 * and takes over view and audio by disabling the scene's "Server Camera" camera and listener.
 * Every other player copy has its HUD canvas, its own camera, its audio listener, its skill input
 * and its collision script turned off. This leaves one camera, one listener and one input handler
 * active on each client.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlayerNetworkController : MonoBehaviour {
    private Transform server_camera;
    private Transform player_CameraTransform;
    private Camera player_Camera;
    private AudioListener player_AudioListener;
    /// <summary>
    /// Copy of PlayerController.isLocalPlayer, read once in Start and not refreshed afterwards.
    /// </summary>
    private bool isLocalPlayer;

    void Start () {
        PlayerController pc = GetComponent<PlayerController>();
        isLocalPlayer = pc.isLocalPlayer;

        if (isLocalPlayer) {
            // Other scripts find players by this tag, such as the target search in the bleed and
            // slow skills and the hook's trigger test.
            gameObject.tag = "Player";

            // 関連するサーバカメラのコンポーネントを無効化
            GameObject server = GameObject.Find("Server Camera");
            // Find returns null when no object named "Server Camera" exists, and this line would
            // then throw.
            server.transform.GetComponent<Camera>().enabled = false;
            server.transform.GetComponent<AudioListener>().enabled = false;
        }

        // 非ローカルプレイヤーの場合
        if(isLocalPlayer == false) {
            // プレイヤーカメラをコンポーネントを取得
            player_CameraTransform = transform.FindChild("Player Camera");
            // FindChild("Player Camera") is used without a check, so that child must exist; the
            // components and scripts found here are each null-checked before being disabled.
            player_Camera = player_CameraTransform.GetComponent<Camera>();
            player_AudioListener = player_CameraTransform.GetComponent<AudioListener>();

            // プレイヤースクリプト
            PlayerSkillController playerSkillController = GetComponent<PlayerSkillController>();
            PlayerCollision playerCollision = GetComponent<PlayerCollision>();

            // HUDキャンバス
            Transform canvas = transform.FindChild("Player HUD Canvas");

            // HUDキャンバス
            if (canvas) {
                canvas.gameObject.SetActive(false);
            }

            // プレイヤーカメラ
            if (player_Camera) {
                player_Camera.enabled = false;
            }

            // プレイヤーオーディオ
            if (player_AudioListener) {
                player_AudioListener.enabled = false;
            }

            // プレイヤー制御
            if (playerSkillController) {
                playerSkillController.enabled = false;
            }

            if (playerCollision) {
                playerCollision.enabled = false;
            }
        }
	}

}
