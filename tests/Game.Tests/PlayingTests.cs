// The local player's own jobs, through the client scene that examples/Play builds, with the test as the server.
// The stand-in's touching does the work: energy and players are put where the player meets them.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives the local player Bob through client-side play, with the test acting as the server. Each
/// test joins, then sends wire messages through Tell or server.Send, feeds energy nodes, and
/// injects clicks, keys and mouse moves through Host.Apply. Results are checked in three places:
/// Bob's PlayerBaseValue stats, HUD sizes and colours found by path under the bob object, and the
/// messages the client sends back, read through server.WaitFor, Drain and Seen. Feed and LevelUp
/// are shared steps. A level takes fifty fed nodes, and the learn panel must show before a choice
/// is applied.
/// </summary>
public class PlayingTests : ClientSide
{
    /// <summary>
    /// Makes each Feed call's node names unique, rising once per call. xUnit builds a new instance
    /// for each test, so the first Feed in a test uses the tag n-0-0- and names its first node
    /// n-0-0-0, which EatingEnergy expects in Energy Destroy.
    /// </summary>
    int fed;

    /// <summary>
    /// Looked up on each access, so it always reads the component now on bob.
    /// </summary>
    PlayerBaseValue Bob { get { return bob.GetComponent<PlayerBaseValue>(); } }

    float Hud(string path, bool height)
    {
        // The tests read how full a HUD bar is from its Foreground's sizeDelta under Bob's Player
        // HUD Canvas: height for skill icons, width for the EXP bar.
        Vector2 size = Part(bob, "Player HUD Canvas/" + path + "/Foreground").GetComponent<RectTransform>().sizeDelta;
        return height ? size.y : size.x;
    }

    // Energy nodes under Bob, as the server would send them, 25 to a message; steps until Bob has met them.
    void Feed(int count, string kind = "n")
    {
        // A node entry is the tag, the index, then %0%0 as its two coordinates; the second call
        // with kind r sends r-0-1-0%0%0.
        string tag = kind + "-0-" + fed++ + "-";
        // Splits the nodes into batches of at most 25, trimming the last one with Math.Min: count
        // 50 sends 25 and 25, and count 49 sends 25 and 24.
        for (int i = 0; i < count; i += 25)
            server.Send("Instantiate Energy|" + string.Join("|", Enumerable.Range(i, System.Math.Min(25, count - i)).Select(k => tag + k + "%0%0")));
        // GameObject.Find matches the node's name, which is its id without the coordinates, as
        // n-0-0-ann shows below; only the last index of this call is looked for.
        Assert.True(Loop.Until(() => GameObject.Find(tag + (count - 1)) != null));
        Loop.Frames(1);
    }

    void LevelUp(int choice)
    {
        // Fifty nodes is what brings the learn panel up, as LevellingUpAndLearning shows: 49 do
        // not.
        Feed(50);
        Assert.True(Shown(bob, "Player HUD Canvas/Learn Skill Panel"));
        Host.Apply("learn " + choice);
    }

    [Fact]
    public void EatingEnergy()
    {
        Join();
        // Health is first set to 50 so that the heal from eating one node can be seen: it reports
        // 60.
        Tell("Player Chenge Health|1|50", () => Bob.get_blood() == 50);
        Feed(1);
        Assert.Empty(GameObject.FindGameObjectsWithTag("EnergyNode"));
        // After one normal node, the first skill icon's fill is 100 high and the EXP bar is 20
        // wide.
        Assert.Equal(100, Hud("Skill Panel/Skill01", true));
        Assert.Equal(20, Hud("EXP Panel/Background", false));
        Assert.Equal("1", Part(bob, "Health/Score").GetComponent<Text>().text);
        // Skips the first message seen and every position report, then expects score, destroy and
        // heal in exactly this order.
        Assert.Equal(new[] { "Player Score|1", "Energy Destroy|n-0-0-0", "Player Heal|60" }, server.Drain().Skip(1).Where(m => !m.StartsWith("Player Position")).Take(3));

        Feed(1, "r");
        Feed(1, "o");
        Feed(1, "u");
        Loop.Frames(2);
        // Nodes of kinds r, o and u fed at level one are not eaten: each stays as a child under
        // its own group in Energy.
        Assert.Equal(3, Part(GameObject.Find("Energy"), "r").childCount + Part(GameObject.Find("Energy"), "o").childCount + Part(GameObject.Find("Energy"), "u").childCount);
        // A node at offset 0,50 is also left alone.
        Tell("Instantiate Energy|n-0-0-ann%0%50", () => GameObject.Find("n-0-0-ann") != null);
        Loop.Frames(2);
        Assert.NotNull(GameObject.Find("n-0-0-ann"));
        // A node at 300,300 is removed by the client itself and reported as Energy Destroy, yet
        // the score below stays at 1.
        server.Send("Instantiate Energy|n-0-0-map%300%300");
        Assert.NotNull(server.WaitFor("Energy Destroy|n-0-0-map"));
        Assert.Null(GameObject.Find("n-0-0-map"));
        Assert.Equal("1", Part(bob, "Health/Score").GetComponent<Text>().text);
    }

    [Fact]
    public void LevellingUpAndLearning()
    {
        Join();
        Host.Apply("learn 1");
        Feed(49);
        Assert.False(Shown(bob, "Player HUD Canvas/Learn Skill Panel"));
        Feed(1);
        Assert.True(Shown(bob, "Player HUD Canvas/Learn Skill Panel"));
        Assert.DoesNotContain(server.Seen, m => m.StartsWith("Learn Skill"));
        Host.Apply("learn 2");
        Assert.NotNull(server.WaitFor("Learn Skill|1|2"));
        // Learning at level two raises max blood to 140 and tells the server.
        Assert.NotNull(server.WaitFor("Change Max Blood|140"));
        Assert.False(Shown(bob, "Player HUD Canvas/Learn Skill Panel"));
        Assert.True(Shown(bob, "Skin/Level01/Skill02"));
        Assert.Equal(2, Bob.skill_ability(1));
        Assert.Equal(2, Bob.get_playerLevel());
        // After the first learn: skill one has ability 2, Bob is level 2, damage is 17, and the
        // EXP bar is empty again.
        Assert.Equal(17, Bob.get_damage(), 5);
        Assert.Equal(0, Hud("EXP Panel/Background", false));

        Feed(50);
        Assert.Equal("血量上升\n傷害上升", Part(bob, "Player HUD Canvas/Learn Skill Panel/skill01/Text").GetComponent<Text>().text);
        Host.Apply("learn 2");
        // Learning choice 2 at the next level hides the Skin/Level00 look.
        Assert.False(Shown(bob, "Skin/Level00"));
        LevelUp(1);
        Assert.Equal(7, Bob.skill_ability(2));
        // The second skill's icon is tinted translucent red once it has been learnt.
        Assert.Equal(new Color(1, 0, 0, 0.4f), Part(bob, "Player HUD Canvas/Skill Panel/Skill02/Foreground").GetComponent<Image>().color);
        int score = Bob.player_score;
        Feed(1, "b");
        Feed(1, "r");
        // The b node stays uneaten (one child remains), so the whole gain of 5 comes from the r
        // node.
        Assert.Equal(score + 5, Bob.player_score);
        Assert.Equal(1, GameObject.Find("Energy/b").transform.childCount);

        LevelUp(1);
        LevelUp(1);
        // Two more levels bring the third skill's ability to 13, after which an o node is worth
        // 10.
        Assert.Equal(13, Bob.skill_ability(3));
        score = Bob.player_score;
        Feed(1, "o");
        Assert.Equal(score + 10, Bob.player_score);
        Feed(1, "u");
        Assert.Equal(1, GameObject.Find("Energy/u").transform.childCount);
        Feed(50);
        // At level seven the first option on the learn panel is greyed out, and learning it leaves
        // the level at 7.
        Assert.Equal(new Color(0, 0, 0, 0.5f), Part(bob, "Player HUD Canvas/Learn Skill Panel/skill01").GetComponent<Image>().color);
        Host.Apply("learn 1");
        Assert.Equal(7, Bob.get_playerLevel());
        score = Bob.player_score;
        Feed(1, "u");
        // A u node is now worth 100, while one u node remains under Energy/u.
        Assert.Equal(score + 100, Bob.player_score);
        Assert.Equal(1, GameObject.Find("Energy/u").transform.childCount);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    public void PassiveSkillOfLevelTwo(int choice)
    {
        Join();
        LevelUp(1);
        Feed(50);
        // Health is set to 130 before learning so that a heal to 112 can be told apart.
        Tell("Player Chenge Health|1|130", () => Bob.get_blood() == 130);
        Host.Apply("learn " + choice);
        Assert.Equal(choice, bob.GetComponent<PassiveSkill01>().get_passive_skill());
        double[] max = { 140 * 1.2, 140, 140 * 0.8 };
        // Max blood is 140 scaled by the choice, then times 1.2 plus 20. Choice 1 gives 168 × 1.2
        // + 20 = 221.6, choice 2 gives 188, and choice 3 gives 112 × 1.2 + 20 = 154.4.
        Assert.NotNull(server.WaitFor("Change Max Blood|" + (max[choice - 1] * 1.2 + 20)));
        Assert.Equal(choice == 2 ? 115 : 100, Bob.get_move_speed(), 5);
        Assert.Equal(choice == 2 ? 4.8 : 8, Bob.get_rota_speed(), 5);
        // Damage is 17, times 1.15 for choice 3, then times 1.2 plus 5: this gives 25.4, or about
        // 28.46 for choice 3.
        Assert.Equal((choice == 3 ? 17 * 1.15 : 17) * 1.2 + 5, Bob.get_damage(), 5);
        // Only choice 3 heals, bringing the 130 health down to its new base of 112.
        Assert.Equal(choice == 3, server.Drain().Contains("Player Heal|112"));
    }

    [Fact]
    public void SelectingASkill()
    {
        Join();
        Host.Apply("key 3");
        Loop.Frames(1);
        // Key 3 turns on the Select mark of slot three and of no other slot.
        for (int i = 1; i <= 4; i++) Assert.Equal(i == 3, Shown(bob, "Player HUD Canvas/Skill Panel/Skill0" + i + "/Select"));
    }

    [Fact]
    public void CastingDash()
    {
        Join(ax: 200);
        Host.Apply("click");
        Loop.Frames(20);
        Assert.InRange(bob.transform.position.z, 60, 120);
        // The dash ends 60 to 120 forward in z within 20 frames, and leaves the body at rest.
        Assert.Equal(0, bob.GetComponent<Rigidbody>().velocity.magnitude);
    }

    [Fact]
    public void CastingHookPullsTheCasterToAMapObject()
    {
        Join(bx: 300, bz: 150, ax: 0, az: 0);
        Host.Apply("key 2");
        Host.Apply("click");
        // Key 2 with a click sends the hook's target; once the server echoes it for player 1, one
        // Hook exists and pulls Bob past z 220.
        Assert.NotNull(server.WaitFor("Skill Hook|300%150%0"));
        Tell("Player Skill Hook|1|300%150%0", () => GameObject.FindGameObjectsWithTag("Hook").Length == 1);
        Assert.True(Loop.Until(() => bob.transform.position.z > 220, 40));
    }

    [Fact]
    public void CastingHookPullsALocalPlayerItHits()
    {
        Join(az: 100, ar: 180);
        Tell("Player Skill Hook|2|0%100%180", () => GameObject.FindGameObjectsWithTag("Hook").Length == 1);
        // Another player's hook that hits Bob makes the client report an attack of 10 on player 1
        // and pulls Bob forward.
        Assert.NotNull(server.WaitFor("Player Attack|1|10", 40));
        Assert.True(Loop.Until(() => bob.transform.position.z > 50, 20));
    }

    [Fact]
    public void CastingSmoke()
    {
        Join(ax: 200);
        Host.Apply("key 3");
        Host.Apply("mouse 400 400");
        Host.Apply("click");
        Assert.NotNull(server.WaitFor("Skill Smoke|"));
        // With the mouse aimed, smoke throws the body forward at more than 300 in z within three
        // frames.
        Assert.True(Loop.Until(() => bob.GetComponent<Rigidbody>().velocity.z > 300, 3));
    }

    // Cast at the player's own feet, the smoke's pull has no direction: the body keeps its velocity and Bob steers on.
    [Fact]
    public void CastingSmokeUnderThePlayer()
    {
        Join(ax: 200);
        Host.Apply("key 3");
        Host.Apply("click");
        // With no mouse move, the smoke target is sent as 0%0; Bob is then steered to the side.
        Assert.NotNull(server.WaitFor("Skill Smoke|0%0"));
        Loop.Frames(6);
        Host.Apply("mouse 600 300");
        Assert.True(Loop.Until(() => bob.transform.position.x > 20, 40));
    }

    [Fact]
    public void CastingBleed()
    {
        Join(az: -50);
        // Three level-ups with choice 1, then key 2, select bleed.
        LevelUp(1);
        LevelUp(1);
        LevelUp(1);
        Host.Apply("key 2");
        Host.Apply("click");
        Loop.Frames(2);
        // A click with no other player in range sends no bleed; after moving player 2 to 30,60,
        // the next click targets player 2.
        Assert.DoesNotContain(server.Seen, m => m.StartsWith("Skill Bleed"));
        Tell("Players Position Rotation|2%30%60%0", () => ann.transform.position.z > 59);
        Host.Apply("click");
        Assert.NotNull(server.WaitFor("Skill Bleed|2"));

        double max = Bob.get_max_blood(), blood = Bob.get_blood();
        int seen = server.Drain().Count;
        // Once bleeding, Bob's bar turns red.
        Tell("Player Skill Bleed|1", () => BarColor(bob).Equals(new Color(1, 0, 0, 1)));
        Loop.Frames(310);
        double[] heals = server.Drain().Skip(seen).Where(m => m.StartsWith("Player Heal|")).Select(m => double.Parse(m.Substring(12))).ToArray();
        Assert.InRange(heals.Length, 5, 6);
        // Each heal report is 2% of max blood lower than the last. For example, with max 200 and
        // blood 100 the reports read 96, 92 and so on; five or six arrive in 310 frames, then the
        // bar turns cyan.
        for (int i = 0; i < heals.Length; i++) Assert.Equal(blood - max * 0.02 * (i + 1), heals[i], 3);
        Assert.Equal(new Color(0, 1, 1, 1), BarColor(bob));
    }

    [Fact]
    public void CastingSlow()
    {
        Join();
        LevelUp(1);
        LevelUp(1);
        // Choice 2 at the third learn puts slow on key 2.
        LevelUp(2);
        Host.Apply("key 2");
        Host.Apply("click");
        Assert.NotNull(server.WaitFor("Skill Slow|2"));
        // Slow halves move speed to 50 and turn speed to 4, and the body then moves at 50. Both
        // return to 100 and 8 after another 420 frames.
        Tell("Player Skill Slow|1", () => Bob.get_move_speed() == 50);
        Assert.Equal(4, Bob.get_rota_speed());
        Host.Apply("mouse 800 300");
        Loop.Frames(100);
        Assert.Equal(50, bob.GetComponent<Rigidbody>().velocity.magnitude, 1);
        Loop.Frames(420);
        Assert.Equal(100, Bob.get_move_speed());
        Assert.Equal(8, Bob.get_rota_speed());
    }

    [Fact]
    public void CastingStealth()
    {
        Join();
        LevelUp(1);
        LevelUp(1);
        LevelUp(3);
        Host.Apply("key 2");
        Host.Apply("click");
        Assert.NotNull(server.WaitFor("Skill Stealth"));
        server.Send("Player Skill Stealth|1");
        Loop.Frames(5);
        // Under its own stealth Bob's Skin still shows, and no Stop Stealth is sent until a health
        // change message arrives.
        Assert.True(Shown(bob, "Skin"));
        Assert.DoesNotContain(server.Drain(), m => m == "Stop Stealth");
        server.Send("Player Chenge Health|1|50");
        Assert.NotNull(server.WaitFor("Stop Stealth"));
    }

    [Fact]
    public void Bumping()
    {
        Join(az: 40);
        Host.Apply("click");
        Assert.NotNull(server.WaitFor("Player Attack|2|10", 50));
        float hit = bob.transform.position.z;
        Loop.Frames(5);
        // A hit on player 2 is reported as 10 damage and bounces Bob back in z.
        Assert.True(bob.transform.position.z < hit);
        server.Send("Player Change Skin|2|010000|");
        Host.Apply("mouse 400 500");
        // After player 2's skin changes to 010000 the bump deals 15. Once player 2 is placed
        // facing 180, it deals 10 again.
        Assert.NotNull(server.WaitFor("Player Attack|2|15", 100));
        server.Send("Players Position Rotation|1%0%0%0|2%0%40%180");
        Assert.Equal("Player Attack|2|10", server.WaitFor(m => m.StartsWith("Player Attack|2|"), 100));
    }

    [Fact]
    public void Jungle()
    {
        Join(bx: -300, bz: 300);
        Material jungle = GameObject.Find("Jungle").GetComponent<MeshRenderer>().material;
        // Standing at -300,300 fades the Jungle material to alpha 0.1; steering out brings it back
        // to 1 with Bob 45 to 60 from that spot.
        Assert.True(Loop.Until(() => jungle.color.a == 0.1f, 5));
        Host.Apply("mouse 800 300");
        Assert.True(Loop.Until(() => jungle.color.a == 1, 60));
        Assert.InRange(Vector3.Distance(bob.transform.position, new Vector3(-300, 0, 300)), 45, 60);
    }
}
