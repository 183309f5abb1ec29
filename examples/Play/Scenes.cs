// The scenes that Unity would load: their objects, components, inspector values and prefabs.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Both builders only create objects; running them is left to Engine.Step, since each new
/// GameObject adds its transform to Engine.roots and its scripts get Start on the next step.
/// </summary>
public static class Scenes
{
    // "Server" with Server then ServerUpdate, and its spawn points: the player ring lies inside the plain energy area.
    public static GameObject ServerScene()
    {
        // Components run in the order they were added, because Engine.Behaviours walks each
        // object's component list in order, so every frame Server's Update comes before
        // ServerUpdate's.
        GameObject go = new GameObject("Server");
        Server server = go.AddComponent<Server>();
        go.AddComponent<ServerUpdate>();
        server.playerSpawnPoint = Point(null, "Player Spawn Point", 150, 0, 0);
        server.energySpawnPoints = Corners("Energy", -300, -300, 300, 300);
        // Each coloured area is 200 wide and centred 500 out along one axis (orange and green on
        // x, purple and black on z), so none of them overlaps the plain square from -300 to 300.
        server.oreangEnergySpawnPoints = Corners("Orange Energy", 400, -100, 600, 100);
        server.greenEnergySpawnPoints = Corners("Green Energy", -600, -100, -400, 100);
        server.purpleEnergySpawnPoints = Corners("Purple Energy", -100, 400, 100, 600);
        server.blackEnergySpawnPoints = Corners("Black Energy", -100, -600, 100, -400);
        // Not a Corners pair: a single point at z = 1000, farther out than any area above.
        server.rbyEnergySpawnPoints = new List<GameObject> { Point(null, "RBY Energy Spawn Point", 0, 0, 1000) };
        return go;
    }

    public static GameObject ClientScene()
    {
        // The holder is inactive, so Engine.Objects skips it and every prefab under it: their
        // scripts never start and their spheres never touch; Object.Instantiate makes each copy
        // active.
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        GameObject hook = Point(prefabs, "Hook", 0, 0, 0);
        // A Rigidbody plus a trigger sphere of radius 5: Physics.Step only checks pairs where at
        // least one side has a Rigidbody, and a trigger on either side turns contact into
        // OnTriggerEnter and OnTriggerStay.
        hook.tag = "Hook";
        hook.AddComponent<Hook>();
        hook.AddComponent<Rigidbody>();
        Sphere(hook, 5, true);
        GameObject smoke = Point(prefabs, "Smoke", 0, 0, 0);
        smoke.AddComponent<Smoke>();
        smoke.AddComponent<MeshRenderer>();
        // energyNode receives these prefabs in this same order, so index i of client.energyNode
        // carries the tag tags[i].
        string[] tags = { "EnergyNode", "OrangeNode", "GreenNode", "PurpleNode", "RedNode", "BlueNode", "YellowNode", "BlackNode" };
        GameObject[] nodes = new GameObject[tags.Length];
        for (int i = 0; i < tags.Length; i++)
        {
            nodes[i] = Point(prefabs, tags[i], 0, 0, 0);
            nodes[i].tag = tags[i];
            nodes[i].AddComponent<Destroy>();
            // The nodes have no Rigidbody, so two nodes never report touching each other; a node
            // reports only against a body such as the player, whose radius 10 meets this 5 when
            // their centres come under 15 apart.
            Sphere(nodes[i], 5, true);
        }
        GameObject player = PlayerPrefab(prefabs, hook, smoke);

        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        GameObject nameInput = Point(canvas, "Player Name", 0, 0, 0);
        nameInput.AddComponent<InputField>();
        GameObject reSpawnCanvas = new GameObject("ReSpawn Canvas");
        reSpawnCanvas.AddComponent<Canvas>();
        reSpawnCanvas.SetActive(false);

        GameObject energy = new GameObject("Energy");
        // One empty child per character, each named by that character.
        foreach (char c in "nogprbyu") Point(energy, c.ToString(), 0, 0, 0);

        // 500 up and turned 90 degrees about x, so the camera points straight down; it shares the
        // MainCamera tag with each player's own camera.
        GameObject serverCamera = Point(null, "Server Camera", 0, 500, 0);
        serverCamera.tag = "MainCamera";
        serverCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
        serverCamera.AddComponent<Camera>();
        serverCamera.AddComponent<AudioListener>();
        new GameObject("Game Light").AddComponent<Light>();
        new GameObject("Campfire Light").AddComponent<Light>().intensity = 0;

        // With a Rigidbody and a trigger of radius 40 at (300, 0, 300), it reports OnTriggerEnter
        // against any sphere that comes within 40 plus that sphere's radius, for example a player
        // centre within 50.
        GameObject mapObject = Point(null, "Map Object", 300, 0, 300);
        mapObject.tag = "Map Object";
        mapObject.AddComponent<MapObjectCollision>();
        mapObject.AddComponent<Rigidbody>();
        Sphere(mapObject, 40, true);
        // No Rigidbody and not a trigger: only a body with a Rigidbody, such as the player, can
        // touch it, and then the player gets OnCollisionEnter once, when the centres first come
        // under 60 apart (50 + 10).
        GameObject jungle = Point(null, "Jungle", -300, 0, 300);
        jungle.tag = "Jungle";
        jungle.AddComponent<MeshRenderer>().material.color = new Color(0, 0.5f, 0, 1);
        Sphere(jungle, 50, false);

        GameObject go = new GameObject("Client");
        Client client = go.AddComponent<Client>();
        client.canvas = canvas.GetComponent<Canvas>();
        client.reSpawnCanvas = reSpawnCanvas.GetComponent<Canvas>();
        client.playerNameInput = nameInput.GetComponent<InputField>();
        client.playerPrefab = player;
        client.energyNode = nodes;
        return go;
    }

    // Children in this order: PlayerCollision reads GetChild(0..3) as front, left, right, back.
    static GameObject PlayerPrefab(GameObject prefabs, GameObject hook, GameObject smoke)
    {
        // A non-trigger sphere of radius 10 with a Rigidbody: against the trigger prefabs it gets
        // trigger messages, and against the jungle it gets collision messages.
        GameObject p = Point(prefabs, "Player", 0, 0, 0);
        p.tag = "Player";
        p.AddComponent<Rigidbody>();
        Sphere(p, 10, false);
        p.AddComponent<PlayerController>();
        // Kept so that blood_rect can be set once the health bar's foreground exists.
        PlayerBaseValue baseValue = p.AddComponent<PlayerBaseValue>();
        p.AddComponent<PlayerCollision>();
        p.AddComponent<PlayerSkillController>();
        p.AddComponent<PlayerNetworkController>();
        p.AddComponent<PassiveSkill01>();
        p.AddComponent<Skill01_Dash>();
        // The hook and smoke prefabs lie outside the player's hierarchy, so in a copy made by
        // Object.Instantiate these fields keep pointing at the prefabs, not at copies.
        p.AddComponent<Skill02_Hook>().player_hook = hook;
        p.AddComponent<Skill03_Smoke>().player_smoke = smoke;
        p.AddComponent<Skill07_Bleed>();
        p.AddComponent<Skill08_Slow>();
        p.AddComponent<Skill09_Stealth>();
        // Each offset is 10, the sphere's radius, so these points lie on the player's surface.
        Point(p, "Front", 0, 0, 10);
        Point(p, "Left", -10, 0, 0);
        Point(p, "Right", 10, 0, 0);
        Point(p, "Back", 0, 0, -10);

        GameObject health = Point(p, "Health", 0, 0, 0);
        health.AddComponent<Billboard>();
        Point(health, "Name", 0, 0, 0).AddComponent<Text>();
        Point(health, "Score", 0, 0, 0).AddComponent<Text>().text = "0";
        GameObject background = Point(health, "Background", 0, 0, 0);
        background.AddComponent<Image>();
        GameObject foreground = Point(background, "Foreground", 0, 0, 0);
        foreground.AddComponent<Image>().color = new Color(0, 1, 1, 1);
        // blood_rect gets the foreground's RectTransform, 100 wide and 10 high.
        baseValue.blood_rect = Rect(foreground, 100, 10);

        GameObject hud = Point(p, "Player HUD Canvas", 0, 0, 0);
        hud.AddComponent<Canvas>();
        GameObject skillPanel = Point(hud, "Skill Panel", 0, 0, 0);
        // Four slot objects, Skill01 to Skill04; only the first one's Select marker starts active.
        for (int i = 1; i <= 4; i++)
        {
            GameObject skill = Point(skillPanel, "Skill0" + i, 0, 0, 0);
            Point(skill, "Select", 0, 0, 0).SetActive(i == 1);
            GameObject skillForeground = Point(skill, "Foreground", 0, 0, 0);
            skillForeground.AddComponent<Image>();
            Rect(skillForeground, 100, 0);
        }
        GameObject learnPanel = Point(hud, "Learn Skill Panel", 0, 0, 0);
        // Hidden at first; its three buttons are named with a lowercase "skill01" to "skill03",
        // unlike the slots above.
        learnPanel.SetActive(false);
        for (int i = 1; i <= 3; i++)
        {
            GameObject button = Point(learnPanel, "skill0" + i, 0, 0, 0);
            button.AddComponent<Image>();
            Point(button, "Text", 0, 0, 0).AddComponent<Text>();
        }
        // Builds EXP Panel/Background/Foreground in one chain; the foreground starts 0 wide and 20
        // high.
        Rect(Point(Point(Point(hud, "EXP Panel", 0, 0, 0), "Background", 0, 0, 0), "Foreground", 0, 0, 0), 0, 20);

        GameObject skin = Point(p, "Skin", 0, 0, 0);
        // Level00 has no children, while Level01 to Level06 each hold Skill01 to Skill03, all
        // inactive.
        Point(skin, "Level00", 0, 0, 0);
        for (int level = 1; level <= 6; level++)
        {
            GameObject l = Point(skin, "Level0" + level, 0, 0, 0);
            for (int i = 1; i <= 3; i++) Point(l, "Skill0" + i, 0, 0, 0).SetActive(false);
        }

        // A child 60 above the player, so each copy of the player brings its own camera; it
        // carries the MainCamera tag too.
        GameObject camera = Point(p, "Player Camera", 0, 60, 0);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<AudioListener>();
        camera.AddComponent<CameraFollow>();
        return p;
    }

    /// <summary>
    /// The world position is set while g is still a root, and then the parent is attached; every
    /// parent used here sits at the origin, so local and world positions agree.
    /// </summary>
    static GameObject Point(GameObject parent, string name, float x, float y, float z)
    {
        GameObject g = new GameObject(name);
        g.transform.position = new Vector3(x, y, z);
        if (parent != null) g.transform.parent = parent.transform;
        return g;
    }

    // A pair of corner points.
    static List<GameObject> Corners(string name, float x0, float z0, float x1, float z1)
    {
        // Two points, named "<name> Spawn Point 0" and "<name> Spawn Point 1", on the y = 0 plane.
        return new List<GameObject> { Point(null, name + " Spawn Point 0", x0, 0, z0), Point(null, name + " Spawn Point 1", x1, 0, z1) };
    }

    /// <summary>
    /// The given radius replaces the 0.5 default.
    /// </summary>
    static void Sphere(GameObject g, float radius, bool isTrigger)
    {
        SphereCollider s = g.AddComponent<SphereCollider>();
        s.radius = radius;
        s.isTrigger = isTrigger;
    }

    static RectTransform Rect(GameObject g, float width, float height)
    {
        RectTransform r = g.AddComponent<RectTransform>();
        r.sizeDelta = new Vector2(width, height);
        return r;
    }
}
