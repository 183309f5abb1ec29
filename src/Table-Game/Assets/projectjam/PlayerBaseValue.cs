/*
 * Holds one player's stats (health, damage, speeds, experience, level, score and four skill-energy
 * gauges) and keeps the HUD bars and the network Client in step with them. Only the local player
 * reacts to pickups. Touching an energy node adds energy, experience and score, then removes the
 * node; coloured nodes count only when the matching skill has been learned. When experience fills
 * to 1000, check_player_levelUp fills in and shows the Learn Skill Panel. learn_skill then records
 * the chosen option, raises the level, max health and damage, and resets experience. Health values
 * arrive through OnChangeBlood, which hides the player and starts the respawn flow at zero or
 * below.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerBaseValue : MonoBehaviour
{
    private bool isLocalPlayer;
    /// <summary>
    /// Gauges 0 to 3. Gauge 0 is fed by plain energy nodes, gauge 1 by red, blue and yellow nodes,
    /// gauge 2 by orange, green and purple nodes, and gauge 3 by black nodes. Each value is also
    /// the height of HUD bar Skill0{index+1}.
    /// </summary>
    private double[] skill_enegy = new double[4];
    /// <summary>
    /// Skill codes by slot. learn_skill writes (player_level - 1) * 3 + choice into slot
    /// now_max_skill. For example, a level-3 choice of 2 stores 8 in slot 2, and a level-5 choice
    /// of 1 stores 13 in slot 3. OnTriggerEnter compares slot 2 with 7 to 9 and slot 3 with 13 to
    /// 15.
    /// </summary>
    private int[] skill = new int[6];
    /// <summary>
    /// This is the next skill slot to fill. It starts at 1 and advances only when learn_skill runs
    /// at a level other than 2 or 4, so the choices at levels 1, 3, 5 and 6 land in slots 1, 2, 3
    /// and 4.
    /// </summary>
    private int now_max_skill;

    public double move_speed = 100;
    public double rota_speed = 8;

    
    /// <summary>
    /// Energy added per pickup for every node type except black, which adds a fixed 20.
    /// </summary>
    public double enegy_growth_rate = 100;

    public double player_blood = 100;
    public double player_damage = 10;
    /// <summary>
    /// Divisor for the health bar and cap for healing. Each learn_skill sets it to old * 1.2 + 20,
    /// so it goes 100, 140, 188.
    /// </summary>
    private double max_player_blood = 100;

    /// <summary>
    /// Its width is set to health as a percentage of max health, from 0 to 100.
    /// </summary>
    public RectTransform blood_rect;

    /// <summary>
    /// Kept between 0 and 1000 by change_playerEXP, and also used directly as the pixel width of
    /// the EXP bar.
    /// </summary>
    public double player_exp = 0;
    /// <summary>
    /// Experience per non-black pickup. The level-6 branch of check_player_levelUp sets it to 0.
    /// </summary>
    public double exp_growth_rate = 20;
    public int player_level = 1;
    public int player_score = 0;


    void Start()
    {
        PlayerController playerController = GetComponent<PlayerController>();

        // Read once here. Every pickup branch and Respawn depend on this cached value.
        isLocalPlayer = playerController.isLocalPlayer;

        skill_enegy[0] = 0;
        skill_enegy[1] = 0;
        skill_enegy[2] = 0;
        skill_enegy[3] = 0;

        // Slot 1 is filled first. The preset codes 1 to 3 stand until learn_skill overwrites their
        // slots.
        now_max_skill = 1;
        skill[1] = 1;
        skill[2] = 2;
        skill[3] = 3;
    }

    /// <summary>
    /// Runs only for the local player. It disconnects through the Client and shows the Client's
    /// respawn canvas. OnChangeBlood then deactivates this object.
    /// </summary>
    private void Respawn()
    {
        if (isLocalPlayer)
        {
            Client client = GameObject.Find("Client").GetComponent<Client>();
            client.CommandDisconnect();

            client.reSpawnCanvas.gameObject.SetActive(true);
        }
    }

    void OnTriggerEnter(Collider coll)
    {
        if (!isLocalPlayer)
        {
            //如果不是自己的角色則不需要執行以下內容
            return;
        }

        // A plain node fills gauge 0, gives experience and 1 score point, and heals 10% of max
        // health. Every branch below also requires this object to be tagged "Player".
        if (coll.gameObject.tag == "EnergyNode")
        {
            if (gameObject.tag == "Player")
            {
                add_skill_enegy(0, enegy_growth_rate);
                change_playerEXP(exp_growth_rate);
                change_playerScore(1);
                coll.GetComponent<Destroy>().cmdOnDestroy();

                if (player_blood < max_player_blood)
                {
                    // The heal is clamped to the cap. With a max of 140 and health at 130, 130 +
                    // 14 = 144 exceeds 140, so health becomes 140.
                    if (player_blood + max_player_blood * 0.1 > max_player_blood)
                    {
                        player_blood = max_player_blood;
                    }
                    else
                    {
                        player_blood += max_player_blood * 0.1;
                    }

                    // CommandHeal receives the new absolute health, not the amount healed. It is
                    // sent only when health was below max.
                    Client client = GameObject.Find("Client").GetComponent<Client>();
                    client.CommandHeal(gameObject, player_blood);
                }
            }

        }

        // Red, blue and yellow nodes count only when slot 2 holds the matching code 7, 8 or 9 from
        // the level-3 choice. Otherwise the node is left in place. Each counted node fills gauge 1
        // and gives 5 score.
        if (coll.gameObject.tag == "RedNode" && skill[2] == 7)
        {
            if (gameObject.tag == "Player")
            {
                add_skill_enegy(1, enegy_growth_rate);
                change_playerEXP(exp_growth_rate);
                change_playerScore(5);
                coll.GetComponent<Destroy>().cmdOnDestroy();
            }
        }

        if (coll.gameObject.tag == "BlueNode" && skill[2] == 8)
        {
            if (gameObject.tag == "Player")
            {
                add_skill_enegy(1, enegy_growth_rate);
                change_playerEXP(exp_growth_rate);
                change_playerScore(5);
                coll.GetComponent<Destroy>().cmdOnDestroy();
            }
        }

        if (coll.gameObject.tag == "YellowNode" && skill[2] == 9)
        {
            if (gameObject.tag == "Player")
            {
                add_skill_enegy(1, enegy_growth_rate);
                change_playerEXP(exp_growth_rate);
                change_playerScore(5);
                coll.GetComponent<Destroy>().cmdOnDestroy();
            }
        }

        // Orange, green and purple nodes check slot 3 for 13, 14 or 15 from the level-5 choice.
        // They fill gauge 2 and give 10 score.
        if (coll.gameObject.tag == "OrangeNode" && skill[3] == 13)
        {
            if (gameObject.tag == "Player")
            {
                add_skill_enegy(2, enegy_growth_rate);
                change_playerEXP(exp_growth_rate);
                change_playerScore(10);
                coll.GetComponent<Destroy>().cmdOnDestroy();
            }
        }

        if (coll.gameObject.tag == "GreenNode" && skill[3] == 14)
        {
            if (gameObject.tag == "Player")
            {
                add_skill_enegy(2, enegy_growth_rate);
                change_playerEXP(exp_growth_rate);
                change_playerScore(10);
                coll.GetComponent<Destroy>().cmdOnDestroy();
            }
        }

        if (coll.gameObject.tag == "PurpleNode" && skill[3] == 15)
        {
            if (gameObject.tag == "Player")
            {
                add_skill_enegy(2, enegy_growth_rate);
                change_playerEXP(exp_growth_rate);
                change_playerScore(10);
                coll.GetComponent<Destroy>().cmdOnDestroy();
            }
        }

        // Black nodes need level 7 or more. They add a fixed 20 to gauge 3 and 100 score, and give
        // no experience.
        if (coll.gameObject.tag == "BlackNode")
        {
            if (gameObject.tag == "Player" && player_level >= 7)
            {
                add_skill_enegy(3, 20);
                change_playerScore(100);
                coll.GetComponent<Destroy>().cmdOnDestroy();
            }
        }

    }

    /// <summary>
    /// learn_skill:
    /// 
    /// passive = 1
    /// 
    ///                         level_1:
    ///                         
    ///             red = 1 ( 1 + ( level - 1 ) * 3 )
    ///             blue = 2 ( 2 + ( level - 1 ) * 3 )
    ///             yellow = 3 ( 3 + ( level - 1 ) * 3 )
    ///             
    ///                         level_2:
    ///                         
    ///             orange = 4 ( 1 + ( level - 1 ) * 3 )
    ///             green = 5 ( 2 + ( level - 1 ) * 3 )
    ///             purple = 6( 3 + ( level - 1 ) * 3 )
    ///             
    ///                         level_3:
    ///                         
    ///             black = 7 ( 1 + ( level - 1 ) * 3 )
    ///             
    /// 
    /// 
    /// </summary>
    public void learn_skill( int learn_skill)
    {
        // Hides the panel and resets experience to 0 through change_playerEXP(0), which also
        // empties the EXP bar.
        Transform hud = transform.FindChild("Player HUD Canvas");
        hud.FindChild("Learn Skill Panel").gameObject.SetActive(false);
        change_playerEXP(0);

        //換裝
        if(player_level == 2)
        {
            // At level 2 the base skin Level00 is hidden before the chosen skin part is shown
            // below.
            Transform level_00 = transform.FindChild("Skin/Level00");
            level_00.gameObject.SetActive(false);
        }

        //更換UI狀態與變數狀態
        if (player_level == 2 || player_level == 4)
        {
            if (player_level == 2)
            {
                GetComponent<PassiveSkill01>().learn_passive_skill(learn_skill);
            }
           
        }
        else
        {
            // For example, level 1 choice 3 stores 3 in slot 1, and level 6 choice 1 stores 16 in
            // slot 4.
            skill[now_max_skill] = (player_level - 1) * 3 + learn_skill;

            Transform skill_panel = hud.FindChild("Skill Panel/Skill0" + now_max_skill + "/Foreground");
            RectTransform skill_temp = skill_panel.GetComponent<RectTransform>();
            Image color = skill_panel.GetComponent<Image>();

            // Codes without a case (1 to 3 at level 1, 16 to 18 at level 6) leave the slot's bar
            // colour unchanged.
            switch ((player_level - 1) * 3 + learn_skill )         
            {
                case 7:
                    color.color = new Color(1, 0, 0, 0.4f);
                    break;
                case 8:
                    color.color = new Color(0, 0, 1, 0.4f);
                    break;
                case 9:
                    color.color = new Color(1, 1, 0, 0.4f);
                    break;
                case 13:
                    color.color = new Color(1, 0.5f, 0, 0.4f);
                    break;
                case 14:
                    color.color = new Color(0, 1, 0, 0.4f);
                    break;
                case 15:
                    color.color = new Color(1, 0, 1, 0.4f);
                    break;

            }

            // A height of 0 empties the new slot's bar display.
            skill_temp.sizeDelta = new Vector2(skill_temp.sizeDelta.x, 0);

            now_max_skill++;
        }

        // The path uses the level before the increment below. For example, level 3 choice 2 shows
        // "Skin/Level03/Skill02".
        Transform skill_skin = transform.FindChild("Skin/Level0" + player_level + "/Skill0" + learn_skill);
        skill_skin.gameObject.SetActive(true);


        //同步
        Client client = GameObject.Find("Client").GetComponent<Client>();
        client.CommandLearnSkill( player_level , learn_skill );
        // The Client is told the old level above. Everything after this line uses the new level.
        player_level++;

        // Max health goes from 100 to 140. change_max_blood also rescales the health bar.
        change_max_blood(max_player_blood * 1.2 + 20);
        client.CommandPlayerLevelUp(gameObject, max_player_blood);

        // Damage goes from 10 to 17 (10 * 1.2 + 5), then to 25.4.
        player_damage *= 1.2;
        player_damage += 5;
    }
    
    /// <summary>
    /// Returns the code stored in a slot. An index outside 0 to 5 throws IndexOutOfRangeException.
    /// </summary>
    public int skill_ability( int sk )
    {
        return skill[sk];
    }

    public double get_skill_enegy( int skill_index)
    {
        return skill_enegy[skill_index];
    }

    /// <summary>
    /// num is added only while the gauge is below 100, so one add can carry it past 100 (90 + 100 =
    /// 190). At 100 or more, further adds are ignored, and only a num of 0 empties the gauge.
    /// Passing 0 below 100 changes nothing.
    /// </summary>
    public void add_skill_enegy(int skill_index, double num)
    {
        if (skill_enegy[skill_index] < 100)
        {
            skill_enegy[skill_index] = skill_enegy[skill_index] + num;
        }
        else
        {
            if (num == 0)
            {
                skill_enegy[skill_index] = 0;
            }
        }
        Transform hud = transform.FindChild("Player HUD Canvas");
        // The bar index is one higher than the gauge index, so gauge 0 drives Skill01.
        RectTransform skill_temp = hud.FindChild("Skill Panel/Skill0" + (skill_index + 1) + "/Foreground").GetComponent<RectTransform>();
        skill_temp.sizeDelta = new Vector2(skill_temp.sizeDelta.x, (float)skill_enegy[skill_index]);
    }


    /// <summary>
    /// These setters replace the value. PlayerController reads move and rotation speed on every
    /// local physics step.
    /// </summary>
    public void change_speed(double s)
    {
        move_speed = s;
    }

    public double get_move_speed()
    {
        return move_speed;
    }

    public void change_rota( double s)
    {
        rota_speed = s;
    }
    public double get_rota_speed()
    {
        return rota_speed;
    }


    /// <summary>
    /// Applies an absolute health value. The bar width is a percentage of max, so 70 of 140 gives
    /// 50. At 0 or below it starts Respawn and deactivates the whole player object.
    /// </summary>
    public void OnChangeBlood( double currentblood)
    {
        player_blood = currentblood;

        blood_rect.sizeDelta = new Vector2((float)(player_blood / max_player_blood) * 100, blood_rect.sizeDelta.y);

        if (player_blood <= 0)
        {
            Respawn();
            transform.gameObject.SetActive(false);
        }
    }
    
    public double get_blood()
    {
        return player_blood;
    }

    public void change_player_damage( double change_damage)
    {
        player_damage = change_damage;
    }

    public double get_damage()
    {
        return player_damage;
    }

    /// <summary>
    /// If current health exceeds the new cap, it is clamped and sent to the Client as a heal. The
    /// bar is always rescaled, so raising the cap alone shrinks it: 100 of 140 gives width 71.4.
    /// </summary>
    public void change_max_blood( double change_blood)
    {
        max_player_blood = change_blood;

        if (player_blood > max_player_blood)
        {
            player_blood = max_player_blood;

            Client client = GameObject.Find("Client").GetComponent<Client>();
            client.CommandHeal(gameObject, player_blood);
        }

        OnChangeBlood(player_blood);

    }

    public double get_max_blood()
    {
        return max_player_blood;
    }

    /// <summary>
    /// Changes nothing locally. It passes the source player, this player and the amount to
    /// Client.CommandHealthChange.
    /// </summary>
    public void return_player_blood(GameObject playerFrom, double calculate)
    {
        Client client = GameObject.Find("Client").GetComponent<Client>();
        client.CommandHealthChange(playerFrom, gameObject, calculate);

    }

    /// <summary>
    /// A value of 0 resets experience to 0. Gains are added only below 1000. Reaching 1000 clamps
    /// the value and runs the level check once, so 980 + 20 triggers it. Further gains are ignored
    /// until learn_skill resets experience.
    /// </summary>
    public void change_playerEXP( double exp)
    {
        if (exp == 0)
            player_exp = 0;

        if(player_exp < 1000)
        {
            player_exp += exp;

            if(player_exp >= 1000)
            {
                player_exp = 1000;
                check_player_levelUp();
            }
        }


        Transform hud = transform.FindChild("Player HUD Canvas");
        RectTransform skill_temp = hud.FindChild("EXP Panel/Background/Foreground").GetComponent<RectTransform>();
        skill_temp.sizeDelta = new Vector2((float)player_exp, skill_temp.sizeDelta.y);
    }

    public void change_playerScore( int score)
    {
        // The running total, not the increment, is shown under Health/Score and sent to the
        // Client.
        player_score += score;

        Transform score_display = transform.Find("Health/Score");
        Text score_text = score_display.GetComponent<Text>();
        score_text.text = player_score.ToString();

        Client client = GameObject.Find("Client").GetComponent<Client>();
        client.CommandPlayerScore(gameObject, player_score);
    }

    public int get_playerLevel()
    {
        return player_level;
    }

    private void check_player_levelUp()
    {
        // Each branch fills in the three buttons of Learn Skill Panel for the current level, then
        // shows the panel. At level 7 or above nothing happens, and experience stays at 1000.
        if (player_level == 6)
        {
            print("player level 6");
            Transform hud = transform.FindChild("Player HUD Canvas");

            //黑色按鈕
            Image skill_panel = hud.FindChild("Learn Skill Panel/skill01").GetComponent<Image>();
            Text skill_text = hud.FindChild("Learn Skill Panel/skill01/Text").GetComponent<Text>();
            skill_panel.color = new Color(0, 0, 0, 0.5f);
            skill_text.fontSize = 20;
            skill_text.color = new Color(1, 1, 1, 1);
            skill_text.text = "清除前方\n扇形能量";

            skill_panel = hud.FindChild("Learn Skill Panel/skill02").GetComponent<Image>();
            skill_text = hud.FindChild("Learn Skill Panel/skill02/Text").GetComponent<Text>();
            skill_panel.color = new Color(0, 0, 0, 0.5f);
            skill_text.fontSize = 20;
            skill_text.color = new Color(1, 1, 1, 1);
            skill_text.text = "遠程攻擊";

            skill_panel = hud.FindChild("Learn Skill Panel/skill03").GetComponent<Image>();
            skill_text = hud.FindChild("Learn Skill Panel/skill03/Text").GetComponent<Text>();
            skill_panel.color = new Color(0, 0, 0, 0.5f);
            skill_text.fontSize = 20;
            skill_text.color = new Color(1, 1, 1, 1);
            skill_text.text = "偷取能量";

            //顯示出面板
            hud.FindChild("Learn Skill Panel").gameObject.SetActive(true);
            // After this, no pickup adds experience, so the level-6 choice is the last one opened
            // through this path.
            exp_growth_rate = 0;
        }
        else if (player_level == 1)
        {
            // Level 1 shows the panel with whatever texts and colours it already has.
            print("player level 1");
            Transform hud = transform.FindChild("Player HUD Canvas");
            hud.FindChild("Learn Skill Panel").gameObject.SetActive(true);
        }
        else if (player_level == 2)
        {
            print("player level 2");
            Transform hud = transform.FindChild("Player HUD Canvas");

            //顯示文字到按鈕
            Text skill_text = hud.FindChild("Learn Skill Panel/skill01/Text").GetComponent<Text>();
            skill_text.fontSize = 20;
            skill_text.text = "血量上升\n傷害上升";
            skill_text = hud.FindChild("Learn Skill Panel/skill02/Text").GetComponent<Text>();
            skill_text.fontSize = 20;
            skill_text.text = "速度上升\n轉速下降";
            skill_text = hud.FindChild("Learn Skill Panel/skill03/Text").GetComponent<Text>();
            skill_text.fontSize = 20;
            skill_text.text = "攻擊上升\n血量下降";


            //顯示出面板
            hud.FindChild("Learn Skill Panel").gameObject.SetActive(true);
        }
        else if (player_level == 3)
        {
            print("player level 3");
            Transform hud = transform.FindChild("Player HUD Canvas");

            //顯示文字到按鈕
            Image skill_panel = hud.FindChild("Learn Skill Panel/skill01").GetComponent<Image>();
            Text skill_text = hud.FindChild("Learn Skill Panel/skill01/Text").GetComponent<Text>();
            skill_panel.color = new Color(1, 0, 0, 0.5f);
            skill_text.fontSize = 40;
            skill_text.text = "流血";

            skill_panel = hud.FindChild("Learn Skill Panel/skill02").GetComponent<Image>();
            skill_text = hud.FindChild("Learn Skill Panel/skill02/Text").GetComponent<Text>();
            skill_panel.color = new Color(0, 0, 1, 0.5f);
            skill_text.fontSize = 40;
            skill_text.text = "緩速";

            skill_panel = hud.FindChild("Learn Skill Panel/skill03").GetComponent<Image>();
            skill_text = hud.FindChild("Learn Skill Panel/skill03/Text").GetComponent<Text>();
            skill_panel.color = new Color(1, 1, 0, 0.5f);
            skill_text.fontSize = 40;
            skill_text.text = "隱形";

            //顯示出面板
            hud.FindChild("Learn Skill Panel").gameObject.SetActive(true);
        }
        else if (player_level == 4)
        {
            print("player level 4");
            Transform hud = transform.FindChild("Player HUD Canvas");

            //顯示文字到按鈕
            Image skill_panel = hud.FindChild("Learn Skill Panel/skill01").GetComponent<Image>();
            Text skill_text = hud.FindChild("Learn Skill Panel/skill01/Text").GetComponent<Text>();
            // Level 4 sets all three buttons to the same white tint.
            skill_panel.color = new Color(1, 1, 1, 0.5f);
            skill_text.fontSize = 20;
            skill_text.text = "能量\n自動回復";

            skill_panel = hud.FindChild("Learn Skill Panel/skill02").GetComponent<Image>();
            skill_text = hud.FindChild("Learn Skill Panel/skill02/Text").GetComponent<Text>();
            skill_panel.color = new Color(1, 1, 1, 0.5f);
            skill_text.fontSize = 20;
            skill_text.text = "視野增加\n技能增強";

            skill_panel = hud.FindChild("Learn Skill Panel/skill03").GetComponent<Image>();
            skill_text = hud.FindChild("Learn Skill Panel/skill03/Text").GetComponent<Text>();
            skill_panel.color = new Color(1, 1, 1, 0.5f);
            skill_text.fontSize = 20;
            skill_text.text = "偷襲\n背刺";

            //顯示出面板
            hud.FindChild("Learn Skill Panel").gameObject.SetActive(true);
        }
        else if (player_level == 5)
        {
            print("player level 5");
            Transform hud = transform.FindChild("Player HUD Canvas");

            //顯示文字到按鈕
            Image skill_panel = hud.FindChild("Learn Skill Panel/skill01").GetComponent<Image>();
            Text skill_text = hud.FindChild("Learn Skill Panel/skill01/Text").GetComponent<Text>();
            skill_panel.color = new Color(1, 0.5f, 0, 0.5f);
            skill_text.fontSize = 40;
            skill_text.text = "定身";

            skill_panel = hud.FindChild("Learn Skill Panel/skill02").GetComponent<Image>();
            skill_text = hud.FindChild("Learn Skill Panel/skill02/Text").GetComponent<Text>();
            skill_panel.color = new Color(0, 1, 0, 0.5f);
            skill_text.fontSize = 40;
            skill_text.text = "沉默";

            skill_panel = hud.FindChild("Learn Skill Panel/skill03").GetComponent<Image>();
            skill_text = hud.FindChild("Learn Skill Panel/skill03/Text").GetComponent<Text>();
            skill_panel.color = new Color(1, 0, 1, 0.5f);
            skill_text.fontSize = 40;
            skill_text.text = "混亂";

            //顯示出面板
            hud.FindChild("Learn Skill Panel").gameObject.SetActive(true);
        }
    }
}
