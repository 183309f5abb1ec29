// The client's jobs, through the client scene that examples/Play builds, with the test as the server.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ClientTests : ClientSide
{
    [Fact]
    public void Joining()
    {
        // The skill string's first digit picks the skin part under Level01 and its second the one
        // under Level02, so 230000 shows Skill02 and Skill03.
        Join(annSkills: "230000");
        Assert.False(client.canvas.gameObject.activeSelf);
        // Objects are named id|name; id 1's first entry carries the name unknow, and no object may
        // come from it.
        Assert.Null(GameObject.Find("1|unknow"));
        Assert.Equal("Ann", Part(ann, "Health/Name").GetComponent<Text>().text);
        Assert.Equal("0", Part(ann, "Health/Score").GetComponent<Text>().text);
        Assert.Equal(100, BarWidth(ann));
        Assert.Equal(RigidbodyConstraints.FreezePosition, ann.GetComponent<Rigidbody>().constraints);
        Assert.False(Shown(ann, "Player HUD Canvas"));
        Assert.Null(Part(ann, "Player Camera"));
        Assert.True(Shown(ann, "Skin/Level01/Skill02") && Shown(ann, "Skin/Level02/Skill03"));
        Assert.False(Shown(ann, "Skin/Level00"));
        Assert.Equal(3, ann.GetComponent<PassiveSkill01>().get_passive_skill());

        Assert.Equal("Player", bob.tag);
        Assert.True(bob.GetComponent<PlayerController>().isLocalPlayer);
        // Bob's own camera becomes the main one and the server's camera is switched off.
        Assert.False(GameObject.Find("Server Camera").GetComponent<Camera>().enabled);
        Assert.Equal("Player Camera", Camera.main.name);
        Assert.True(Shown(bob, "Player HUD Canvas"));
    }

    [Fact]
    public void Steering()
    {
        Join();
        // 200 pixels right of the screen centre, which lies over Bob, steers him toward +x, yaw
        // 90.
        Host.Apply("mouse 600 300");
        Loop.Frames(60);
        Assert.Equal(90, bob.transform.eulerAngles.y, 0);
        Assert.Equal(100, bob.GetComponent<Rigidbody>().velocity.magnitude, 1);
        // 60 frames are 1.2 s, so at speed 100 Bob covers at most 120 units.
        Assert.InRange(bob.transform.position.x, 80, 120);
        // Fields 1 to 3 of the message are x, z and yaw.
        string[] sent = server.Drain().Last(m => m.StartsWith("Player Position Rotation|")).Split('|', '%');
        Assert.Equal(bob.transform.position.x, float.Parse(sent[1]), 2);
        Assert.Equal(bob.transform.position.z, float.Parse(sent[2]), 2);
        Assert.Equal(bob.transform.eulerAngles.y, float.Parse(sent[3]), 2);

        Host.Apply("mouse 400 300");
        Loop.Frames(3);
        Assert.Equal(0, bob.GetComponent<Rigidbody>().velocity.magnitude);

        server.Send("Players Position Rotation|1%100%0%90|2%30%60%45");
        // Catching Ann short of (30, 0, 60) once she starts moving shows that the move is spread
        // over frames.
        Loop.Until(() => ann.transform.position != new Vector3(0, 0, 50));
        Assert.NotEqual(new Vector3(30, 0, 60), ann.transform.position);
        Assert.True(Loop.Until(() => Vector3.Distance(ann.transform.position, new Vector3(30, 0, 60)) < 0.01f));
        Assert.Equal(45, ann.transform.eulerAngles.y, 1);
        // Hidden at x 500, Ann reappears at x 200 placed exactly, with no glide.
        Tell("Players Position Rotation|2%500%0%0", () => !ann.activeSelf);
        Tell("Players Position Rotation|2%200%0%0", () => ann.activeSelf);
        Assert.Equal(new Vector3(200, 0, 0), ann.transform.position);
    }

    [Fact]
    public void SteeringUnderACommaLocale()
    {
        CultureInfo before = CultureInfo.CurrentCulture;
        // Under de-DE the comma is the decimal sign, yet numbers on the wire must keep dots both
        // ways.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Join();
            Host.Apply("mouse 600 300");
            Loop.Frames(20);
            // Key 2 and a click fire the hook; its x must lie between 1 and Bob's x.
            Host.Apply("key 2");
            Host.Apply("click");
            string[] hook = server.WaitFor("Skill Hook|").Split('|', '%');
            Assert.InRange(float.Parse(hook[1], CultureInfo.InvariantCulture), 1, bob.transform.position.x);
            Tell("Players Position Rotation|2%30.5%60.25%45", () => Vector3.Distance(ann.transform.position, new Vector3(30.5f, 0, 60.25f)) < 0.01f);
        }
        finally { CultureInfo.CurrentCulture = before; }
    }

    [Fact]
    public void EnergyAppearsAndGoes()
    {
        Join();
        // Entries are id%x%z; the leading letter, n or r, picks the group under Energy and the
        // tag.
        Tell("Instantiate Energy|n-0-1-a%-100%20|r-0-1-b%-30%-40", () => GameObject.Find("Energy/r/r-0-1-b") != null);
        GameObject n = GameObject.Find("Energy/n/n-0-1-a");
        Assert.Equal(new Vector3(-100, 0, 20), n.transform.position);
        Assert.Equal("EnergyNode", n.tag);
        Assert.Equal("RedNode", GameObject.Find("r-0-1-b").tag);
        Tell("Energy Destroy|n-0-1-a", () => GameObject.Find("n-0-1-a") == null);
        Assert.NotNull(GameObject.Find("r-0-1-b"));
    }

    [Fact]
    public void HealthScoreAndMaxBlood()
    {
        Join();
        Tell("Player Chenge Health|2|40", () => BarWidth(ann) == 40);
        Tell("Player Chenge Score|2|7", () => Part(ann, "Health/Score").GetComponent<Text>().text == "7");
        // The width is 100 * health / max: 40 of 200 gives 20.
        Tell("Player Chenge MaxBlood|2|200", () => BarWidth(ann) == 20);
        // Bob's max change is not waited for; after health 50 his bar is expected at 50, not the
        // 25 that Ann's rule gives.
        server.Send("Player Chenge MaxBlood|1|200");
        Tell("Player Chenge Health|1|50", () => BarWidth(bob) != 100);
        Assert.Equal(50, BarWidth(bob));
    }

    [Fact]
    public void DeathAndRespawn()
    {
        Join();
        // Respawn does nothing while its canvas is hidden.
        Host.Apply("respawn");
        // Bob's death hides him, sends Client Disconnect and shows the respawn canvas.
        Tell("Player Chenge Health|1|0", () => !bob.activeSelf);
        Assert.NotNull(server.WaitFor("Client Disconnect"));
        Assert.True(client.reSpawnCanvas.gameObject.activeSelf);
        // Respawn asks for Player Heal|100 and Player ReSpawn; Bob is shown only on the server's
        // Player ReSpawn|1.
        Host.Apply("respawn");
        Assert.NotNull(server.WaitFor("Player Heal|100"));
        Assert.NotNull(server.WaitFor("Player ReSpawn"));
        Assert.False(client.reSpawnCanvas.gameObject.activeSelf);
        Tell("Player ReSpawn|1", () => bob.activeSelf);
        // Typed with the canvas hidden, this sends nothing, so the drain holds one Player ReSpawn.
        Host.Apply("respawn");
        Tell("Player Dead|2", () => !ann.activeSelf);
        Tell("Player ReSpawn|2", () => ann.activeSelf);
        Assert.Single(server.Drain(), m => m == "Player ReSpawn");
    }

    static GameObject[] Smokes() { return GameObject.FindGameObjectsWithTag("Untagged").Where(g => g.name == "Smoke").ToArray(); }

    [Fact]
    public void OthersSkillsAndSkins()
    {
        Join();
        Tell("Player Change Skin|2|120000|", () => Shown(ann, "Skin/Level02/Skill02"));
        Assert.True(Shown(ann, "Skin/Level01/Skill01"));
        Assert.False(Shown(ann, "Skin/Level00"));
        Assert.Equal(2, ann.GetComponent<PassiveSkill01>().get_passive_skill());

        // x%z%yaw places Ann at (20, 0, 60) facing 90 and launches one hook.
        Tell("Player Skill Hook|2|20%60%90", () => GameObject.FindGameObjectsWithTag("Hook").Length == 1);
        Assert.Equal(new Vector3(20, 0, 60), ann.transform.position);
        Assert.Equal(90, ann.transform.eulerAngles.y, 1);
        GameObject hook = GameObject.FindGameObjectsWithTag("Hook")[0];
        Loop.Frames(10);
        // In 10 frames (0.2 s) the hook travels 50 to 70 units from Ann's x of 20, about 250 to
        // 350 units a second.
        Assert.InRange(hook.transform.position.x, 70, 90);

        Tell("Player Skill Smoke|2|10%20", () => Smokes().Length == 1);
        // Smoke appears 40 above the given point; Ann's is opaque, while Bob's own has alpha 0.1.
        Assert.Equal(new Vector3(10, 40, 20), Smokes()[0].transform.position);
        Assert.Equal(1, Smokes()[0].GetComponent<MeshRenderer>().material.color.a);
        Tell("Player Skill Smoke|1|30%20", () => Smokes().Length == 2);
        Assert.Equal(0.1f, Smokes()[1].GetComponent<MeshRenderer>().material.color.a);
        // Both smokes outlast 200 more frames (4 s) and are gone 60 frames later.
        Loop.Frames(200);
        Assert.Equal(2, Smokes().Length);
        Loop.Frames(60);
        Assert.Empty(Smokes());

        Tell("Player Skill Bleed|2", () => BarColor(ann).Equals(new Color(1, 0, 0, 1)));
        // Bleed's red outlasts 290 frames (5.8 s) and ends within 15 more; slow's blue lasts 490
        // to 505 frames.
        Loop.Frames(290);
        Assert.Equal(new Color(1, 0, 0, 1), BarColor(ann));
        Loop.Frames(15);
        Assert.Equal(new Color(0, 1, 1, 1), BarColor(ann));
        Tell("Player Skill Slow|2", () => BarColor(ann).Equals(new Color(0, 0, 1, 1)));
        Loop.Frames(490);
        Assert.Equal(new Color(0, 0, 1, 1), BarColor(ann));
        Loop.Frames(15);
        Assert.Equal(new Color(0, 1, 1, 1), BarColor(ann));

        // Stealth hides the skin and the bar until Player Stop Stealth, or for 490 to 505 frames.
        Tell("Player Skill Stealth|2", () => !Shown(ann, "Skin") && !Shown(ann, "Health"));
        Tell("Player Stop Stealth|2", () => Shown(ann, "Skin") && Shown(ann, "Health"));
        Tell("Player Skill Stealth|2", () => !Shown(ann, "Skin"));
        Loop.Frames(490);
        Assert.False(Shown(ann, "Skin"));
        Loop.Frames(15);
        Assert.True(Shown(ann, "Skin") && Shown(ann, "Health"));
    }

    [Fact]
    public void DayAndNight()
    {
        Join();
        GameObject game = GameObject.Find("Game Light");
        Light light = game.GetComponent<Light>(), campfire = GameObject.Find("Campfire Light").GetComponent<Light>();
        Tell("Game Time|20", () => Math.Abs(light.intensity - 0.6f) < 1e-5);
        // 270 * 21 / 80 is integer division giving 70, so the pitch is 225 - 70 = 155 at yaw 90.
        Assert.Equal(Quaternion.Euler(225 - 270 * 21 / 80, 90, 0) * Vector3.forward, game.transform.forward);
        Assert.Equal(new[] { 0.5f, 0.5f, 0.5f }, new[] { light.color.r, light.color.g, light.color.b }, (a, b) => Math.Abs(a - b) < 1e-5);
        // Hour 70 gives 0.3 and reddish light; the campfire stays off until hour 66 lights it at
        // 4.
        Tell("Game Time|70", () => Math.Abs(light.intensity - 0.3f) < 1e-5);
        Assert.Equal(new[] { 1, 0.25f, 0.25f }, new[] { light.color.r, light.color.g, light.color.b }, (a, b) => Math.Abs(a - b) < 1e-5);
        Assert.Equal(0, campfire.intensity);
        Tell("Game Time|66", () => campfire.intensity == 4);
        // Hour 13 sets the campfire to 2, and hour 30 leaves it there.
        Tell("Game Time|13", () => campfire.intensity == 2);
        Tell("Game Time|30", () => Math.Abs(light.intensity - 0.9f) < 1e-5);
        Assert.Equal(2, campfire.intensity);
    }

    [Fact]
    public void CameraFollowsItsPlayer()
    {
        Join();
        Host.Apply("mouse 600 300");
        Loop.Frames(30);
        Vector3 p = bob.transform.position;
        // The camera sits 60 above Bob, looking straight down.
        Assert.Equal(new Vector3(p.x, 60, p.z), Camera.main.transform.position);
        Assert.Equal(new Vector3(0, -1, 0), Camera.main.transform.forward);
        // The bar's offset, 15 along world +z and 5 up, does not turn with Bob, who faces +x.
        Assert.Equal(p + Vector3.forward * 15 + Vector3.up * 5, Part(bob, "Health").position);
        // With Bob gone, the server camera is the main one again, with its audio listener on.
        Tell("Player Disconnect|1", () => Camera.main != null && Camera.main.name == "Server Camera");
        Assert.True(GameObject.Find("Server Camera").GetComponent<AudioListener>().enabled);
    }

    [Fact]
    public void Leaving()
    {
        Join();
        // Only Ann's object and her players entry go.
        Tell("Player Disconnect|2", () => GameObject.Find("2|Ann") == null);
        Assert.DoesNotContain(client.players, p => p.connectionId == 2);
        Assert.NotNull(GameObject.Find("1|Bob"));
    }
}
