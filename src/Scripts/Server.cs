/*
 * Runs an authoritative game server over Unity's low-level network transport, with one UDP host
 * and one WebSocket host opened on the same port number. Each frame, Update drains every pending
 * network event and routes text commands, which are UTF-16 strings split on '|', to handlers that
 * change the shared clients list and broadcast the result to everyone. About once a second the
 * same loop calls EnergyUpdate, which adds at most one energy node per spawn area and announces
 * the new nodes in two "Instantiate Energy" messages. Start must run first, because Update does
 * nothing until isStarted is set, and the player and energy spawn tables are filled there.
 * OnConnection replays the full player list and every live energy node to a newly joined
 * connection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class Server : MonoBehaviour
{
    /// <summary>
    /// Also used as the per-area cap for most energy colours and as the modulus for the time part
    /// of energy node IDs.
    /// </summary>
    private const int MAX_CONNECTION = 100;

    public int port = 3000;

    /// <summary>
    /// Host handles returned by AddHost and AddWebsocketHost. Sends go through each client's own
    /// stored hostId instead.
    /// </summary>
    private int hostID;
    private int webHostID;
    /// <summary>
    /// Channel indices handed out by AddChannel in Start; every outgoing message in this class uses
    /// reliableChannel.
    /// </summary>
    public int reliableChannel;
    public int unreliableChannel;

    /// <summary>
    /// Gates Update so no receive happens before the transport, channels, hosts and spawn tables
    /// are set up.
    /// </summary>
    public bool isStarted = false;

    /// <summary>
    /// Shared out-parameter for every NetworkTransport.Send; each send overwrites it and nothing
    /// reads it.
    /// </summary>
    private byte error;

    public GameObject playerSpawnPoint;
    /// <summary>
    /// 36 positions on a circle, filled by GetPlayerSpawnPoint and indexed by connectionId % 36.
    /// </summary>
    private List<Vector3> playerSpawnPosition = new List<Vector3>();

    /// <summary>
    /// These rectangle-based lists are read in consecutive pairs: elements 2k and 2k+1 are opposite
    /// corners of spawn area k.
    /// </summary>
    public List<GameObject> energySpawnPoints;
    public List<GameObject> oreangEnergySpawnPoints;
    public List<GameObject> greenEnergySpawnPoints;
    public List<GameObject> purpleEnergySpawnPoints;
    /// <summary>
    /// One centre point per red/blue/yellow area triple; blue and yellow centres are this point
    /// rotated by ±120 degrees about the origin.
    /// </summary>
    public List<GameObject> rbyEnergySpawnPoints;
    public List<GameObject> blackEnergySpawnPoints;

    public List<ServerClient> clients = new List<ServerClient>();

    /// <summary>
    /// Time.time of the last EnergyUpdate, starting at 0, so the first update happens once more
    /// than energyUpdateRate seconds have passed.
    /// </summary>
    private float lastEnergyUpdate;

    private float energyUpdateRate = 1.0f;

    /// <summary>
    /// Per-colour runtime area lists. Each EnergyNodeArea's area number indexes back into the
    /// matching spawn-point list, and the node lists grow in EnergyUpdate and shrink in
    /// OnEnergyDestroy.
    /// </summary>
    private List<EnergyNodeArea> energyNodesArea = new List<EnergyNodeArea>();
    private List<EnergyNodeArea> orangeEnergyNodesArea = new List<EnergyNodeArea>();
    private List<EnergyNodeArea> greenEnergyNodesArea = new List<EnergyNodeArea>();
    private List<EnergyNodeArea> purpleEnergyNodesArea = new List<EnergyNodeArea>();
    public List<EnergyNodeArea> redEnergyNodesArea = new List<EnergyNodeArea>();
    public List<EnergyNodeArea> blueEnergyNodesArea = new List<EnergyNodeArea>();
    public List<EnergyNodeArea> yellowEnergyNodesArea = new List<EnergyNodeArea>();
    private List<EnergyNodeArea> blackEnergyNodesArea = new List<EnergyNodeArea>();

    /// <summary>
    /// Circle centres for red, blue and yellow energy, parallel to the red, blue and yellow area
    /// lists by index.
    /// </summary>
    public List<Vector3> rEnergySpawnPoint = new List<Vector3>();
    public List<Vector3> bEnergySpawnPoint = new List<Vector3>();
    public List<Vector3> yEnergySpawnPoint = new List<Vector3>();

    /// <summary>
    /// Radius of the disc around each red/blue/yellow centre in which new nodes appear.
    /// </summary>
    public int rbyRandomRange = 300;

    void Start()
    {
        NetworkTransport.Init();
        // Invariant culture makes float ToString and float/double Parse on this thread use '.' as
        // the decimal mark, so coordinates written into messages and read back from them
        // round-trip no matter what locale the machine uses.
        System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

        ConnectionConfig config = new ConnectionConfig();
        // Channel order matters because AddChannel returns sequential indices, and clients must
        // use the same indices in their own config.
        reliableChannel = config.AddChannel(QosType.Reliable);
        unreliableChannel = config.AddChannel(QosType.Unreliable);

        // The same topology, and so the same MAX_CONNECTION limit, serves both hosts; a WebSocket
        // host can share the UDP port number because it listens over TCP.
        HostTopology topology = new HostTopology(config, MAX_CONNECTION);
        hostID = NetworkTransport.AddHost(topology, port, null);
        webHostID = NetworkTransport.AddWebsocketHost(topology, port, null);

        // Both tables must exist before any ConnectEvent is handled, since OnConnection indexes
        // playerSpawnPosition and walks every energy area.
        GetPlayerSpawnPoint();
        GetEnergySpawnArea();
        isStarted = true;
    }

    void Update()
    {
        if (!isStarted)
            return;

        int recHostID;
        int connectionID;
        int channelID;

        // The receive buffer is 1024 bytes; with UTF-16 encoding that is at most 512 characters
        // per incoming message.
        byte[] recBuffer = new byte[1024];
        int bufferSize = 1024;
        int dataSize;
        byte error;

        NetworkEventType recData = NetworkEventType.Nothing;

        // The do-while drains the whole event queue in one frame and always runs at least once, so
        // the energy timer below is checked even on frames with no network traffic.
        do
        {
            recData = NetworkTransport.Receive(out recHostID, out connectionID, out channelID, recBuffer,
                bufferSize, out dataSize, out error);


            switch (recData)
            {
                case NetworkEventType.Nothing:
                    break;
                case NetworkEventType.ConnectEvent:
                    print("Player " + connectionID + "has connected");
                    OnConnection(recHostID, connectionID);
                    break;
                case NetworkEventType.DataEvent:
                    // Messages are UTF-16 text. Field 0 is the command, and later '|' fields are
                    // its arguments, some of which hold sub-fields separated by '%'.
                    string msg = System.Text.Encoding.Unicode.GetString(recBuffer, 0, dataSize);
                    string[] splitData = msg.Split('|');

                    switch (splitData[0])
                    {
                        case "Client Connect":
                            OnClientConnect(connectionID, splitData[1]);
                            break;
                        case "Client Disconnect":
                            OnClientDisconnect(connectionID);
                            break;
                        case "Player ReSpawn":
                            OnPlayerReSpawn(connectionID);
                            break;
                        case "Player Position Rotation":
                            OnPlayerPositionRotation(connectionID, splitData[1]);
                            break;
                        case "Player Attack":
                            OnPlayerAttack(splitData);
                            break;
                        case "Player Heal":
                            OnPlayerHeal(connectionID, splitData[1]);
                            break;
                        case "Player Score":
                            OnPlayerScore(connectionID, splitData[1]);
                            break;
                        case "Change Max Blood":
                            OnChangeMaxBlood(connectionID, splitData[1]);
                            break;
                        case "Learn Skill":
                            // "Learn Skill" carries two integer fields: the skill level (1–6) and
                            // the chosen skill value.
                            OnLearnSkill(connectionID, int.Parse(splitData[1]), int.Parse(splitData[2]));
                            break;
                        case "Skill Hook":
                            OnSkillHook(connectionID, splitData[1]);
                            break;
                        case "Skill Smoke":
                            OnSkillSmoke(connectionID , splitData[1]);
                            break;
                        case "Skill Bleed":
                            OnSkillBleed(splitData[1]);
                            break;
                        case "Skill Slow":
                            OnSkillSlow(splitData[1]);
                            break;
                        case "Skill Stealth":
                            OnSkillStealth(connectionID);
                            break;
                        case "Stop Stealth":
                            OnStopStealth(connectionID);
                            break;
                        case "Energy Destroy":
                            OnEnergyDestroy(splitData[1]);
                            break;
                        default:
                            print("Invalid message : " + msg);
                            break;
                    }
                    break;
                case NetworkEventType.DisconnectEvent:
                    print("Player " + connectionID + "has disconnected");
                    OnDisconnection(connectionID);
                    break;
            }

            // Inside the loop, but the time check means EnergyUpdate runs at most once per
            // energyUpdateRate seconds no matter how many events arrive in one frame.
            if(Time.time - lastEnergyUpdate > energyUpdateRate)
            {
                lastEnergyUpdate = Time.time;
                EnergyUpdate();
            }

        } while (recData != NetworkEventType.Nothing);
    }

    /// <summary>
    /// Rotates the spawn anchor's (x, z) about the world origin in 10-degree steps using the 2D
    /// rotation matrix, which gives 36 points evenly spaced on a circle through the anchor. For
    /// example, an anchor at (10, 0, 0) gives step 9 (90 degrees) at about (0, 0, 10). Y is forced
    /// to 0.
    /// </summary>
    private void GetPlayerSpawnPoint()
    {
        // 10 degrees converted to radians.
        float rate = 10 * (Mathf.PI / 180);

        for (int i = 0; i < 36; i++)
        {
            float x = playerSpawnPoint.transform.position.x * Mathf.Cos(rate * i) - playerSpawnPoint.transform.position.z * Mathf.Sin(rate * i);
            float z = playerSpawnPoint.transform.position.x * Mathf.Sin(rate * i) + playerSpawnPoint.transform.position.z * Mathf.Cos(rate * i);

            Vector3 point = new Vector3(x, 0, z);

            playerSpawnPosition.Add(point);
        }
    }

    /// <summary>
    /// Builds the area tables. Each rectangle-based colour gets one area for every pair of spawn
    /// points, and each red/blue/yellow anchor produces three areas with matching index i.
    /// </summary>
    private void GetEnergySpawnArea()
    {
        for (int i = 0; i < energySpawnPoints.Count; i += 2)
        {
            EnergyNodeArea node = new EnergyNodeArea();

            // i runs 0, 2, 4, ... and integer division gives (0+1)/2=0, (2+1)/2=1, (4+1)/2=2, so
            // area k maps back to points 2k and 2k+1 in EnergyUpdate.
            node.area = (i + 1) / 2;

            energyNodesArea.Add(node);
        }

        for (int i = 0; i < oreangEnergySpawnPoints.Count; i += 2)
        {
            EnergyNodeArea node = new EnergyNodeArea();

            node.area = (i + 1) / 2;

            orangeEnergyNodesArea.Add(node);
        }

        for (int i = 0; i < greenEnergySpawnPoints.Count; i += 2)
        {
            EnergyNodeArea node = new EnergyNodeArea();

            node.area = (i + 1) / 2;

            greenEnergyNodesArea.Add(node);
        }

        for (int i = 0; i < purpleEnergySpawnPoints.Count; i += 2)
        {
            EnergyNodeArea node = new EnergyNodeArea();

            node.area = (i + 1) / 2;

            purpleEnergyNodesArea.Add(node);
        }

        for (int i = 0; i < rbyEnergySpawnPoints.Count; i++)
        {
            // 120 degrees in radians. Red, blue and yellow centres sit a third of a turn apart
            // around the origin.
            float offset = (float)((2.0 / 3.0) * Mathf.PI);

            EnergyNodeArea node = new EnergyNodeArea();

            node.area = i;

            redEnergyNodesArea.Add(node);

            Vector3 rPoint = rbyEnergySpawnPoints[i].transform.position;

            rEnergySpawnPoint.Add(rPoint);

            node = new EnergyNodeArea();

            node.area = i;

            blueEnergyNodesArea.Add(node);

            // Standard counter-clockwise rotation by +offset in the x–z plane. An anchor at (300,
            // 0, 0) gives blue at about (-150, 0, 259.8).
            float bx = rbyEnergySpawnPoints[i].transform.position.x * Mathf.Cos(offset) - rbyEnergySpawnPoints[i].transform.position.z * Mathf.Sin(offset);
            float bz = rbyEnergySpawnPoints[i].transform.position.x * Mathf.Sin(offset) + rbyEnergySpawnPoints[i].transform.position.z * Mathf.Cos(offset);

            Vector3 bPoint = new Vector3(bx, 0, bz);

            bEnergySpawnPoint.Add(bPoint);

            node = new EnergyNodeArea();

            node.area = i;

            yellowEnergyNodesArea.Add(node);

            // Rotation by -offset, the transpose of the blue matrix. The same anchor (300, 0, 0)
            // gives yellow at about (-150, 0, -259.8).
            float yx = rbyEnergySpawnPoints[i].transform.position.x * Mathf.Cos(offset) + rbyEnergySpawnPoints[i].transform.position.z * Mathf.Sin(offset);
            float yz = -1 * rbyEnergySpawnPoints[i].transform.position.x * Mathf.Sin(offset) + rbyEnergySpawnPoints[i].transform.position.z * Mathf.Cos(offset);

            Vector3 yPoint = new Vector3(yx, 0, yz);

            yEnergySpawnPoint.Add(yPoint);
        }

        for (int i = 0; i < blackEnergySpawnPoints.Count; i += 2)
        {
            EnergyNodeArea node = new EnergyNodeArea();

            node.area = (i + 1) / 2;

            blackEnergyNodesArea.Add(node);
        }
    }


    /// <summary>
    /// Random GUID text that makes each energy node ID unique; its own '-' characters come after
    /// the fields OnEnergyDestroy reads.
    /// </summary>
    private string guid()
    {
        return Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Adds at most one node to every area below its cap, then broadcasts the new nodes. Each node
    /// record is "id%x%z", and records are joined by '|'. Plain, orange, green and purple nodes go
    /// in one message, and red, blue, yellow and black nodes go in a second one. Each message is
    /// sent only if it got at least one node and someone is connected. Nodes are still stored when
    /// no client is connected, and OnConnection replays them later.
    /// </summary>
    private void EnergyUpdate()
    {
        string message = "Instantiate Energy|";
        bool getEnergy = false;

        //n = node
        foreach (EnergyNodeArea area in energyNodesArea)
        {
            // Plain energy is capped at 1000 nodes per area, while most other colours use
            // MAX_CONNECTION (100) and black uses 10.
            if (area.energyNodes.Count < 1000)
            {
                int index = area.area * 2;
                // Uniform point in the axis-aligned rectangle spanned by the area's two corner
                // objects, with y fixed at 0.
                Vector3 position = new Vector3(UnityEngine.Random.Range(energySpawnPoints[index].transform.position.x, energySpawnPoints[index + 1].transform.position.x), 0, UnityEngine.Random.Range(energySpawnPoints[index].transform.position.z, energySpawnPoints[index + 1].transform.position.z));

                string id = "n";
                // ID format: colour letter, area number, whole seconds mod 100, GUID, joined by
                // '-'. For example, area 2 at Time.time 157.3 gives "n-2-57-<guid>".
                // OnEnergyDestroy finds the colour list by the first letter and the area by the
                // second field.
                id += '-' + area.area.ToString() + '-' + ((int)Time.time % MAX_CONNECTION).ToString() + '-' + guid();

                EnergyNode node = new EnergyNode();
                node.nodeID = id;
                node.position = position;

                area.energyNodes.Add(node);
                message += id + '%' + position.x.ToString() + '%' + position.z.ToString() + '|';

                getEnergy = true;
            }
        }

        //o = orange
        foreach (EnergyNodeArea area in orangeEnergyNodesArea)
        {
            if (area.energyNodes.Count < MAX_CONNECTION)
            {
                int index = area.area * 2;
                Vector3 position = new Vector3(UnityEngine.Random.Range(oreangEnergySpawnPoints[index].transform.position.x, oreangEnergySpawnPoints[index + 1].transform.position.x), 0, UnityEngine.Random.Range(oreangEnergySpawnPoints[index].transform.position.z, oreangEnergySpawnPoints[index + 1].transform.position.z));

                string id = "o";
                id += '-' + area.area.ToString() + '-' + ((int)Time.time % MAX_CONNECTION).ToString() + '-' + guid();

                EnergyNode node = new EnergyNode();
                node.nodeID = id;
                node.position = position;

                area.energyNodes.Add(node);
                message += id + '%' + position.x.ToString() + '%' + position.z.ToString() + '|';

                getEnergy = true;
            }
        }

        //g = green
        foreach (EnergyNodeArea area in greenEnergyNodesArea)
        {
            if (area.energyNodes.Count < MAX_CONNECTION)
            {
                int index = area.area * 2;
                Vector3 position = new Vector3(UnityEngine.Random.Range(greenEnergySpawnPoints[index].transform.position.x, greenEnergySpawnPoints[index + 1].transform.position.x), 0, UnityEngine.Random.Range(greenEnergySpawnPoints[index].transform.position.z, greenEnergySpawnPoints[index + 1].transform.position.z));

                string id = "g";
                id += '-' + area.area.ToString() + '-' + ((int)Time.time % MAX_CONNECTION).ToString() + '-' + guid();

                EnergyNode node = new EnergyNode();
                node.nodeID = id;
                node.position = position;

                area.energyNodes.Add(node);
                message += id + '%' + position.x.ToString() + '%' + position.z.ToString() + '|';

                getEnergy = true;
            }
        }

        //p = purple
        foreach (EnergyNodeArea area in purpleEnergyNodesArea)
        {
            if (area.energyNodes.Count < MAX_CONNECTION)
            {
                int index = area.area * 2;
                Vector3 position = new Vector3(UnityEngine.Random.Range(purpleEnergySpawnPoints[index].transform.position.x, purpleEnergySpawnPoints[index + 1].transform.position.x), 0, UnityEngine.Random.Range(purpleEnergySpawnPoints[index].transform.position.z, purpleEnergySpawnPoints[index + 1].transform.position.z));

                string id = "p";
                id += '-' + area.area.ToString() + '-' + ((int)Time.time % MAX_CONNECTION).ToString() + '-' + guid();

                EnergyNode node = new EnergyNode();
                node.nodeID = id;
                node.position = position;

                area.energyNodes.Add(node);
                message += id + '%' + position.x.ToString() + '%' + position.z.ToString() + '|';

                getEnergy = true;
            }
        }

        // Removes the trailing '|' left by the last record. If no record was added, the header's
        // own '|' is removed instead, but that message is not sent.
        message = message.Trim('|');

        if (clients.Count > 0)
        {
            if (getEnergy)
            {
                Send(message, reliableChannel, clients);
            }
        }

        // Resets the buffer and the flag so the second batch reports only red, blue, yellow and
        // black nodes.
        message = "Instantiate Energy|";
        getEnergy = false;

        //r = red
        foreach (EnergyNodeArea area in redEnergyNodesArea)
        {
            if (area.energyNodes.Count < MAX_CONNECTION)
            {
                // With integer arguments this picks a whole-number x offset between
                // -rbyRandomRange and rbyRandomRange.
                float randomX = UnityEngine.Random.Range(rbyRandomRange, -1 * rbyRandomRange);
                // Half-height of the circle of radius rbyRandomRange at that x, so the offset
                // stays inside the disc. For example, radius 300 and x = 180 give sqrt(90000 -
                // 32400) = 240, so z is drawn between -240 and 240.
                float tempZ = UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Pow(rbyRandomRange, 2) - UnityEngine.Mathf.Pow(randomX, 2));
                float randomZ = UnityEngine.Random.Range(tempZ, -1 * tempZ);

                // The disc offset is added to this area's centre; area.area indexes the centre
                // list built alongside the area in GetEnergySpawnArea.
                Vector3 position = new Vector3(randomX, 0, randomZ) + rEnergySpawnPoint[area.area];

                string id = "r";
                id += '-' + area.area.ToString() + '-' + ((int)Time.time % MAX_CONNECTION).ToString() + '-' + guid();

                EnergyNode node = new EnergyNode();
                node.nodeID = id;
                node.position = position;

                area.energyNodes.Add(node);
                message += id + '%' + position.x.ToString() + '%' + position.z.ToString() + '|';

                getEnergy = true;
            }
        }

        //b = blue
        foreach (EnergyNodeArea area in blueEnergyNodesArea)
        {
            if (area.energyNodes.Count < MAX_CONNECTION)
            {
                float randomX = UnityEngine.Random.Range(rbyRandomRange, -1 * rbyRandomRange);
                float tempZ = UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Pow(rbyRandomRange, 2) - UnityEngine.Mathf.Pow(randomX, 2));
                float randomZ = UnityEngine.Random.Range(tempZ, -1 * tempZ);

                Vector3 position = new Vector3(randomX, 0, randomZ) + bEnergySpawnPoint[area.area];

                string id = "b";
                id += '-' + area.area.ToString() + '-' + ((int)Time.time % MAX_CONNECTION).ToString() + '-' + guid();

                EnergyNode node = new EnergyNode();
                node.nodeID = id;
                node.position = position;

                area.energyNodes.Add(node);
                message += id + '%' + position.x.ToString() + '%' + position.z.ToString() + '|';

                getEnergy = true;
            }
        }

        //y = yellow
        foreach (EnergyNodeArea area in yellowEnergyNodesArea)
        {
            if (area.energyNodes.Count < MAX_CONNECTION)
            {
                float randomX = UnityEngine.Random.Range(rbyRandomRange, -1 * rbyRandomRange);
                float tempZ = UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Pow(rbyRandomRange, 2) - UnityEngine.Mathf.Pow(randomX, 2));
                float randomZ = UnityEngine.Random.Range(tempZ, -1 * tempZ);

                Vector3 position = new Vector3(randomX, 0, randomZ) + yEnergySpawnPoint[area.area];

                string id = "y";
                id += '-' + area.area.ToString() + '-' + ((int)Time.time % MAX_CONNECTION).ToString() + '-' + guid();

                EnergyNode node = new EnergyNode();
                node.nodeID = id;
                node.position = position;

                area.energyNodes.Add(node);
                message += id + '%' + position.x.ToString() + '%' + position.z.ToString() + '|';

                getEnergy = true;
            }
        }

        //u = black
        foreach (EnergyNodeArea area in blackEnergyNodesArea)
        {
            // Black energy uses the rectangle scheme like plain energy, but with a much lower cap
            // of 10 nodes per area.
            if (area.energyNodes.Count < 10)
            {
                int index = area.area * 2;
                Vector3 position = new Vector3(UnityEngine.Random.Range(blackEnergySpawnPoints[index].transform.position.x, blackEnergySpawnPoints[index + 1].transform.position.x), 0, UnityEngine.Random.Range(blackEnergySpawnPoints[index].transform.position.z, blackEnergySpawnPoints[index + 1].transform.position.z));

                string id = "u";
                id += '-' + area.area.ToString() + '-' + ((int)Time.time % MAX_CONNECTION).ToString() + '-' + guid();

                EnergyNode node = new EnergyNode();
                node.nodeID = id;
                node.position = position;

                area.energyNodes.Add(node);
                message += id + '%' + position.x.ToString() + '%' + position.z.ToString() + '|';

                getEnergy = true;
            }
        }

        message = message.Trim('|');

        if (clients.Count > 0)
        {
            if (getEnergy)
            {
                Send(message, reliableChannel, clients);
            }
        }
    }

    /// <summary>
    /// Registers a new connection with default stats, then sends that connection alone a snapshot
    /// of every player, including itself, followed by every stored energy node. It runs on the
    /// transport ConnectEvent, before the client has sent its name, so the name starts as "unknow"
    /// until OnClientConnect sets it.
    /// </summary>
    private void OnConnection(int hostId, int cnnId)
    {
        //Add Client
        ServerClient client = new ServerClient();
        client.hostId = hostId;
        client.connectionId = cnnId;
        client.playerName = "unknow";
        client.max_blood = 100;
        client.blood = 100;
        // Seat comes from the connection ID modulo 36. For example, cnnId 40 uses position index
        // 4, which is 40 degrees around the circle, and gets yaw -40. IDs 36 apart share a seat.
        client.position = playerSpawnPosition[(cnnId % 36)];
        client.rotation = Quaternion.Euler(0, (-10 * (cnnId % 36)), 0);
        // Six skill slots, all 0 at first. OnLearnSkill writes slot level-1.
        client.skill = new int[6];
        client.isActive = true;
        clients.Add(client);

        //Tell myself im connected
        //Tell im connect user
        string m = "Player Connect|" + cnnId + '|';

        int count = 0;

        foreach (ServerClient c in clients)
        {
            count += 1;
            // Player record fields are name, id, x, z, yaw, max blood, blood, skills, score and
            // active flag. The six skill values are written back-to-back with no separator, so
            // {1,0,2,0,0,0} becomes "102000"; one digit per slot holds only while each value is
            // 0–9.
            m += (c.playerName + '%' + c.connectionId + '%' + c.position.x.ToString() + '%' + c.position.z.ToString() + '%' + c.rotation.eulerAngles.y.ToString() + '%' + c.max_blood.ToString() + '%' + c.blood.ToString() + '%' + c.skill[0] + c.skill[1] + c.skill[2] + c.skill[3] + c.skill[4] + c.skill[5] + '%' + c.score + '%' +c.isActive.ToString() + '|');
            
            // Flushes every five player records as a separate message, each repeating the header,
            // so a full server is sent as several small messages.
            if (count >= 5)
            {
                count = 0;
                m = m.Trim('|');
                Send(m, reliableChannel, cnnId);
                m = "Player Connect|" + cnnId + '|';
            }
        }

        // Sends any leftover one to four records; skipping this would drop the tail of the roster
        // whenever the client count is not a multiple of five.
        if (count != 0)
        {
            m = m.Trim('|');
            Send(m, reliableChannel, cnnId);
        }

        // Energy replay goes per area in batches of ten "id%x%z" records. Each area starts a fresh
        // message, so an area's nodes never share a message with another area's nodes, and areas
        // with no nodes send nothing.
        foreach (EnergyNodeArea area in energyNodesArea)
        {
            m = "Instantiate Energy|";
            count = 0;

            foreach (EnergyNode node in area.energyNodes)
            {
                count++;
                m += node.nodeID.ToString() + '%' + node.position.x.ToString() + '%' + node.position.z.ToString() + '|';

                if (count >= 10)
                {
                    count = 0;
                    m = m.Trim('|');
                    Send(m, reliableChannel, cnnId);
                    m = "Instantiate Energy|";
                }
            }

            if (count != 0)
            {
                m = m.Trim('|');
                Send(m, reliableChannel, cnnId);
            }
        }

        foreach (EnergyNodeArea area in orangeEnergyNodesArea)
        {
            m = "Instantiate Energy|";
            count = 0;

            foreach (EnergyNode node in area.energyNodes)
            {
                count++;
                m += node.nodeID.ToString() + '%' + node.position.x.ToString() + '%' + node.position.z.ToString() + '|';

                if (count >= 10)
                {
                    count = 0;
                    m = m.Trim('|');
                    Send(m, reliableChannel, cnnId);
                    m = "Instantiate Energy|";
                }
            }

            if (count != 0)
            {
                m = m.Trim('|');
                Send(m, reliableChannel, cnnId);
            }
        }

        foreach (EnergyNodeArea area in greenEnergyNodesArea)
        {
            m = "Instantiate Energy|";
            count = 0;

            foreach (EnergyNode node in area.energyNodes)
            {
                count++;
                m += node.nodeID.ToString() + '%' + node.position.x.ToString() + '%' + node.position.z.ToString() + '|';

                if (count >= 10)
                {
                    count = 0;
                    m = m.Trim('|');
                    Send(m, reliableChannel, cnnId);
                    m = "Instantiate Energy|";
                }
            }

            if (count != 0)
            {
                m = m.Trim('|');
                Send(m, reliableChannel, cnnId);
            }
        }

        foreach (EnergyNodeArea area in purpleEnergyNodesArea)
        {
            m = "Instantiate Energy|";
            count = 0;

            foreach (EnergyNode node in area.energyNodes)
            {
                count++;
                m += node.nodeID.ToString() + '%' + node.position.x.ToString() + '%' + node.position.z.ToString() + '|';

                if (count >= 10)
                {
                    count = 0;
                    m = m.Trim('|');
                    Send(m, reliableChannel, cnnId);
                    m = "Instantiate Energy|";
                }
            }

            if (count != 0)
            {
                m = m.Trim('|');
                Send(m, reliableChannel, cnnId);
            }
        }

        foreach (EnergyNodeArea area in redEnergyNodesArea)
        {
            m = "Instantiate Energy|";
            count = 0;

            foreach (EnergyNode node in area.energyNodes)
            {
                count++;
                m += node.nodeID.ToString() + '%' + node.position.x.ToString() + '%' + node.position.z.ToString() + '|';

                if (count >= 10)
                {
                    count = 0;
                    m = m.Trim('|');
                    Send(m, reliableChannel, cnnId);
                    m = "Instantiate Energy|";
                }
            }

            if (count != 0)
            {
                m = m.Trim('|');
                Send(m, reliableChannel, cnnId);
            }
        }

        foreach (EnergyNodeArea area in blueEnergyNodesArea)
        {
            m = "Instantiate Energy|";
            count = 0;

            foreach (EnergyNode node in area.energyNodes)
            {
                count++;
                m += node.nodeID.ToString() + '%' + node.position.x.ToString() + '%' + node.position.z.ToString() + '|';

                if (count >= 10)
                {
                    count = 0;
                    m = m.Trim('|');
                    Send(m, reliableChannel, cnnId);
                    m = "Instantiate Energy|";
                }
            }

            if (count != 0)
            {
                m = m.Trim('|');
                Send(m, reliableChannel, cnnId);
            }
        }

        foreach (EnergyNodeArea area in yellowEnergyNodesArea)
        {
            m = "Instantiate Energy|";
            count = 0;

            foreach (EnergyNode node in area.energyNodes)
            {
                count++;
                m += node.nodeID.ToString() + '%' + node.position.x.ToString() + '%' + node.position.z.ToString() + '|';

                if (count >= 10)
                {
                    count = 0;
                    m = m.Trim('|');
                    Send(m, reliableChannel, cnnId);
                    m = "Instantiate Energy|";
                }
            }

            if (count != 0)
            {
                m = m.Trim('|');
                Send(m, reliableChannel, cnnId);
            }
        }

        foreach (EnergyNodeArea area in blackEnergyNodesArea)
        {
            m = "Instantiate Energy|";
            count = 0;

            foreach (EnergyNode node in area.energyNodes)
            {
                count++;
                m += node.nodeID.ToString() + '%' + node.position.x.ToString() + '%' + node.position.z.ToString() + '|';

                if (count >= 10)
                {
                    count = 0;
                    m = m.Trim('|');
                    Send(m, reliableChannel, cnnId);
                    m = "Instantiate Energy|";
                }
            }

            if (count != 0)
            {
                m = m.Trim('|');
                Send(m, reliableChannel, cnnId);
            }
        }
    }

    /// <summary>
    /// Marks the sender inactive but keeps its record, so its stats and seat stay for a later
    /// "Player ReSpawn". The "Player Dead" notice goes to every client, including the sender.
    /// </summary>
    private void OnClientDisconnect(int cnnId)
    {
        // Find returns null for an unknown connection ID, and the field access would then throw.
        clients.Find(x => x.connectionId == cnnId).isActive = false;

        Send("Player Dead|" + cnnId, reliableChannel, clients);
    }

    /// <summary>
    /// Undoes OnClientDisconnect's inactive flag and tells every client the player is back.
    /// </summary>
    private void OnPlayerReSpawn(int cnnId)
    {
        clients.Find(x => x.connectionId == cnnId).isActive = true;

        Send("Player ReSpawn|" + cnnId, reliableChannel, clients);
    }

    /// <summary>
    /// Runs on the transport DisconnectEvent. The record is removed before broadcasting, so the
    /// notice goes only to the connections still in the list.
    /// </summary>
    private void OnDisconnection(int cnnId)
    {
        //Remove this player
        clients.Remove(clients.Find(x => x.connectionId == cnnId));

        //Tell everyone that someone has fefa
        Send("Player Disconnect|" + cnnId, reliableChannel, clients);
    }

    /// <summary>
    /// Stores the name the client sent and broadcasts the player's full record (same field layout
    /// as OnConnection, without the trailing '|') to all clients, including the one that just
    /// connected.
    /// </summary>
    private void OnClientConnect(int cnnId, string data)
    {
        //Set this player's name
        clients.Find(x => x.connectionId == cnnId).playerName = data;

        //Tell everyone new player connect
        ServerClient c = clients.Find(x => x.connectionId == cnnId);

        string m = "Other Player Connect|";
        m += c.playerName + '%'
            + c.connectionId + '%'
            + c.position.x.ToString() + '%'
            + c.position.z.ToString() + '%'
            + c.rotation.eulerAngles.y.ToString() + '%'
            + c.max_blood.ToString() + '%'
            + c.blood.ToString() + '%'
            + c.skill[0] + c.skill[1] + c.skill[2] + c.skill[3] + c.skill[4] + c.skill[5] + '%'
            + c.score.ToString()
            + '%' + c.isActive.ToString();

        Send(m, reliableChannel, clients);
    }

    /// <summary>
    /// Expects "x%z%yaw". Position y is forced to 0 and only the yaw is kept. The state is stored
    /// without being broadcast, and newcomers see it in their OnConnection snapshot.
    /// </summary>
    private void OnPlayerPositionRotation(int cnnId, string data)
    {
        string[] splitData = data.Split('%');

        Vector3 position = new Vector3(float.Parse(splitData[0]), 0, float.Parse(splitData[1]));
        Quaternion rotation = Quaternion.Euler(0, float.Parse(splitData[2]), 0);

        clients.Find(x => x.connectionId == cnnId).position = position;
        clients.Find(x => x.connectionId == cnnId).rotation = rotation;
    }

    /// <summary>
    /// Uses the raw split message: data[1] is the target connection ID and data[2] the damage. For
    /// example, a target with blood 100 hit for 25 ends at 75, and every client receives "Player
    /// Chenge Health|&lt;target&gt;|75". Attacks on an ID not in the list are ignored.
    /// </summary>
    private void OnPlayerAttack(string[] data)
    {
        int target = int.Parse(data[1]);

        if (clients.Find(x => x.connectionId == target) == null)
            return;

        clients.Find(x => x.connectionId == target).blood -= double.Parse(data[2]);

        double h = clients.Find(x => x.connectionId == target).blood;

        string m = "Player Chenge Health|";
        m += target.ToString() + '|' + h;

        Send(m, reliableChannel, clients);
    }

    /// <summary>
    /// Sets blood to the sent value instead of adding to it, then broadcasts the stored value in
    /// the same health message used for attacks.
    /// </summary>
    private void OnPlayerHeal(int cnnId , string data)
    {
        clients.Find(x => x.connectionId == cnnId).blood = double.Parse(data);

        double h = clients.Find(x => x.connectionId == cnnId).blood;

        string m = "Player Chenge Health|";
        m += cnnId.ToString() + '|' + h;

        Send(m, reliableChannel, clients);
    }

    /// <summary>
    /// Overwrites the score with the parsed integer and relays the original text to every client.
    /// </summary>
    private void OnPlayerScore(int cnnId, string data)
    {
        clients.Find(x => x.connectionId == cnnId).score = int.Parse(data);

        string m = "Player Chenge Score|";
        m += cnnId.ToString() + '|' + data;

        Send(m, reliableChannel, clients);
    }

    /// <summary>
    /// Stores max blood as a double and relays the sender's original text instead of the parsed
    /// value.
    /// </summary>
    private void OnChangeMaxBlood(int cnnId, string data)
    {
        clients.Find(x => x.connectionId == cnnId).max_blood = double.Parse(data);

        string m = "Player Chenge MaxBlood|";
        m += cnnId.ToString() + '|' + data;

        Send(m, reliableChannel, clients);
    }

    /// <summary>
    /// level is 1-based, so level 1 writes skill[0], and level must be in 1–6 to fit the array. The
    /// broadcast repeats the full six-digit skill string with a trailing '|'.
    /// </summary>
    private void OnLearnSkill(int cnnId, int level, int skill)
    {
        ServerClient c = clients.Find(x => x.connectionId == cnnId);

        c.skill[level - 1] = skill;

        string m = "Player Change Skin|"+cnnId+"|";
        m += c.skill[0].ToString() + c.skill[1].ToString() + c.skill[2].ToString() + c.skill[3].ToString() + c.skill[4].ToString() + c.skill[5].ToString() + '|';

        Send(m, reliableChannel, clients);
    }

    /// <summary>
    /// The skill handlers below only relay: they prefix a command and, for some skills, the
    /// caster's ID, then forward the client's payload unchanged to every client without changing
    /// server state.
    /// </summary>
    private void OnSkillHook(int cnnId , string data)
    {
        string m = "Player Skill Hook|";
        m += cnnId.ToString() + '|' + data;

        Send(m, reliableChannel, clients);
    }

    private void OnSkillSmoke(int cnnId , string data)
    {
        string m = "Player Skill Smoke|";
        m += cnnId.ToString() + '|' + data;

        Send(m, reliableChannel, clients);
    }

    /// <summary>
    /// Bleed and Slow forward the payload without the sender's ID, so the payload alone must say
    /// who is affected.
    /// </summary>
    private void OnSkillBleed(string data)
    {
        string m = "Player Skill Bleed|";
        m += data;

        Send(m, reliableChannel, clients);
    }

    private void OnSkillSlow(string data)
    {
        string m = "Player Skill Slow|";
        m += data;

        Send(m, reliableChannel, clients);
    }

    private void OnSkillStealth(int cnnId)
    {
        string m = "Player Skill Stealth|";
        m += cnnId.ToString();

        Send(m, reliableChannel, clients);
    }

    private void OnStopStealth(int cnnId)
    {
        string m = "Player Stop Stealth|";
        m += cnnId.ToString();

        Send(m, reliableChannel, clients);
    }

    /// <summary>
    /// Removes one node by its full ID and tells all clients. Splitting "o-2-57-&lt;guid&gt;" on
    /// '-' gives d[0] = "o", which picks the orange list, and d[1] = "2", which picks area 2. IDs
    /// with an unknown letter leave area null and are ignored.
    /// </summary>
    private void OnEnergyDestroy(string data)
    {
        string[] d = data.Split('-');

        EnergyNodeArea area = null;

        switch (d[0][0])
        {
            case 'n':
                area = energyNodesArea.Find(x => x.area == int.Parse(d[1]));
                break;
            case 'o':
                area = orangeEnergyNodesArea.Find(x => x.area == int.Parse(d[1]));
                break;
            case 'g':
                area = greenEnergyNodesArea.Find(x => x.area == int.Parse(d[1]));
                break;
            case 'p':
                area = purpleEnergyNodesArea.Find(x => x.area == int.Parse(d[1]));
                break;
            case 'r':
                area = redEnergyNodesArea.Find(x => x.area == int.Parse(d[1]));
                break;
            case 'b':
                area = blueEnergyNodesArea.Find(x => x.area == int.Parse(d[1]));
                break;
            case 'y':
                area = yellowEnergyNodesArea.Find(x => x.area == int.Parse(d[1]));
                break;
            case 'u':
                area = blackEnergyNodesArea.Find(x => x.area == int.Parse(d[1]));
                break;
        }

        if (area != null)
        {
            // Match is on the full original ID string. If no node has that ID, Remove gets null
            // and removes nothing, but the destroy notice is still broadcast.
            area.energyNodes.Remove(area.energyNodes.Find(x => x.nodeID == data));

            if (clients.Count > 0)
            {
                string message = "Energy Destroy|";
                message += data;

                Send(message, reliableChannel, clients);
            }
        }
    }

    #region Send
    /// <summary>
    /// Single-recipient overload that wraps the looked-up client in a one-element list and reuses
    /// the list overload.
    /// </summary>
    private void Send(string message, int channelId, int cnnId)
    {
        List<ServerClient> c = new List<ServerClient>();
        c.Add(clients.Find(x => x.connectionId == cnnId));

        Send(message, channelId, c);
    }

    /// <summary>
    /// Encodes once and sends the same bytes to each listed client through that client's own host,
    /// so UDP and WebSocket clients are both reached.
    /// </summary>
    public void Send(string message, int channelId, List<ServerClient> c)
    {
        byte[] msg = System.Text.Encoding.Unicode.GetBytes(message);

        foreach (ServerClient sc in c)
        {
            // UTF-16 uses two bytes per char, and string.Length counts chars, so Length * 2 equals
            // the encoded byte count.
            NetworkTransport.Send(sc.hostId, sc.connectionId, channelId, msg, message.Length * 2, out error);
        }
    }
    #endregion
}
