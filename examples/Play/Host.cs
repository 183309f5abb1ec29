// The client's typed lines, as the mouse, the number keys and the buttons that Unity's UI would click.
using System;
using UnityEngine;

public static class Host
{
    public static void Apply(string line)
    {
        // The first word picks the command; one that matches no case, a blank line included, does
        // nothing.
        string[] words = line.Trim().Split(' ');
        Client client = GameObject.Find("Client").GetComponent<Client>();
        switch (words[0])
        {
            case "connect":
                // The name is the whole rest of the trimmed line, so it may hold spaces: connect
                // Red Fox gives Red Fox, and connect alone gives an empty name.
                client.playerNameInput.text = words.Length > 1 ? line.Trim().Substring("connect ".Length) : "";
                client.Connect();
                break;
            case "mouse":
                Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0);
                break;
            case "click":
                Input.PressMouseButton();
                break;
            case "key":
                // Number n is read as key An: key 2 gives Alpha1 + 1, which is Alpha2.
                Input.PressKey(KeyCode.Alpha1 + int.Parse(words[1]) - 1);
                break;
            case "learn":
                GameObject player = Array.Find(GameObject.FindGameObjectsWithTag("Player"), p => p.GetComponent<PlayerController>().isLocalPlayer);
                if (player != null && player.transform.Find("Player HUD Canvas/Learn Skill Panel").gameObject.activeInHierarchy)
                    player.GetComponent<PlayerBaseValue>().learn_skill(int.Parse(words[1]));
                break;
            case "respawn":
                // Ignored unless the respawn canvas is shown.
                if (client.reSpawnCanvas.gameObject.activeSelf) client.ReSpawn();
                break;
        }
    }
}
