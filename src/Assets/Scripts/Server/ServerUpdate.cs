/*
 * Once the Server component on the same object reports it has started, this drives the server's
 * periodic updates. Each frame it checks three independent timers. One sends player positions on
 * the unreliable channel. One rotates the red spawn point, rebuilds the blue and yellow points
 * from it and removes energy nodes near them. One sends a looping time-of-day counter on the
 * reliable channel. All shared state lives on the Server instance, whose client and spawn-point
 * lists are read and changed here.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ServerUpdate : MonoBehaviour
{
    private Server s;
    private float lastMovementUpdate;
    private float rbySpawnUpdate;
    private float gameTime;

    private bool isStarted = false;

    /// <summary>
    /// The three rates are in seconds and are compared with differences of Time.time.
    /// </summary>
    private float movementupdateRate = 0.01f;
    private float spawnUpdateRate = 0.1f;
    private float gameTimeGhangeLightRate = 1f;
    /// <summary>
    /// Cycles from 0 to 79 and starts at 1, so the first value sent is 1.
    /// </summary>
    private int morningNight = 1;

    void Start()
    {
        s = GetComponent<Server>();
    }

    void Update()
    {
        // isStarted is polled each frame until it is true. Meanwhile gameTime follows the clock,
        // so the first Game Time message comes one full second after the start.
        if(isStarted == false)
        {
            isStarted = GetComponent<Server>().isStarted;
            gameTime = Time.time;
        }
        else
        {
            // lastMovementUpdate starts at 0, so the first send is immediate. A rate of 0.01 s is
            // shorter than most frames, so this usually runs once per frame.
            if (Time.time - lastMovementUpdate > movementupdateRate)
            {
                lastMovementUpdate = Time.time;
                if (s.clients.Count > 0)
                {
                    string players = "Players Position Rotation|";
                    foreach (ServerClient sc in s.clients)
                    {
                        // With clients 1 and 2 this builds "Players Position
                        // Rotation|1%x%z%yaw|2%x%z%yaw|". Only x, z and the y euler angle are
                        // sent.
                        players += sc.connectionId.ToString() + '%' + 
                            sc.position.x.ToString() + '%' + 
                            sc.position.z.ToString() + '%' +
                            sc.rotation.eulerAngles.y.ToString() + '|';
                    }
                    players = players.Trim(new char[] { '|' });

                    s.Send(players, s.unreliableChannel, s.clients);
                }
            }

            if (Time.time - rbySpawnUpdate > spawnUpdateRate)
            {
                rbySpawnUpdate = Time.time;

                // Rotating first means the distance check uses this tick's spawn points.
                ChangeRBYSpawn();
                CheckRBYPoints();
    

                // Only the object at index 0 is moved to its new red point.
                s.rbyEnergySpawnPoints[0].transform.position = s.rEnergySpawnPoint[0];
            }

            if (Time.time - gameTime > gameTimeGhangeLightRate)
            {
                gameTime = Time.time;
                // At 80 the counter resets before sending, so 0 is sent and the next value is 1.
                if (morningNight >= 80)
                {
                    morningNight = 0;
                }
                string gt = "Game Time|";
                gt += morningNight.ToString();
                s.Send(gt, s.reliableChannel, s.clients);
                morningNight++;
            }
        }     
    }


    private void ChangeRBYSpawn()
    {
        // This is 0.2 degrees per call. At the 0.1 s spawn rate that gives 2 degrees per second,
        // or one full turn in 180 s.
        float angle = 2 * Mathf.PI / 360 / 5;   //회전값
        for(int i = 0; i <s.rbyEnergySpawnPoints.Count; i++)
        {

            float angle2 = 2 * Mathf.PI / 3;
            float angle3 = 2 * Mathf.PI / 3;

            float rx1 = s.rEnergySpawnPoint[i].x *Mathf.Cos(angle) - s.rEnergySpawnPoint[i].z * Mathf.Sin(angle);
            float rz1 = s.rEnergySpawnPoint[i].x * Mathf.Sin(angle) + s.rEnergySpawnPoint[i].z * Mathf.Cos(angle);
            s.rEnergySpawnPoint[i] = new Vector3(rx1, 0f, rz1); // change red spawn point

            // Rotates the red point just updated above by +120 degrees.
            float rx2 = s.rEnergySpawnPoint[i].x * Mathf.Cos(angle2) - s.rEnergySpawnPoint[i].z * Mathf.Sin(angle2);
            float rz2 = s.rEnergySpawnPoint[i].x * Mathf.Sin(angle2) + s.rEnergySpawnPoint[i].z * Mathf.Cos(angle2);
            Vector3 b_rbyEnergySpawnsPoint = new Vector3(rx2, 0f, rz2);

            // The flipped signs rotate by -120 degrees, so the red, blue and yellow points sit 120
            // degrees apart.
            float rx3 = s.rEnergySpawnPoint[i].x * Mathf.Cos(angle3) + s.rEnergySpawnPoint[i].z * Mathf.Sin(angle3);
            float rz3 = -1 * s.rEnergySpawnPoint[i].x * Mathf.Sin(angle3) + s.rEnergySpawnPoint[i].z * Mathf.Cos(angle3);
            Vector3 y_rbyEnergySpawnsPoint = new Vector3(rx3, 0f, rz3);

            s.bEnergySpawnPoint[i] = b_rbyEnergySpawnsPoint;
            s.yEnergySpawnPoint[i] = y_rbyEnergySpawnsPoint;
        }
    }

    private void CheckRBYPoints()
    {
        foreach (EnergyNodeArea e in s.redEnergyNodesArea)
        {
            string ns = "Energy Destroy|";
            foreach(EnergyNode n in e.energyNodes)
            {
                // Red-area nodes are tested against the yellow point of the same area index. The
                // radius is 1.1 times rbyRandomRange.
                if (Vector3.Distance(n.position, s.yEnergySpawnPoint[e.area]) < s.rbyRandomRange*1.1)
                {
                    ns += n.nodeID.ToString() + '|';
                }
            }
            ns = ns.Trim(new char[] { '|' });
            // When nothing matched, the header-only message is still sent.
            if (s.clients.Count > 0)
            {
                s.Send(ns, s.reliableChannel, s.clients);
            }
            // Nodes are removed only after the loop, because changing a list inside foreach
            // throws. Index 0 is the header, so ids start at 1.
            var enDatas = ns.Split('|');
            for (int i = 1; i < enDatas.Length; i++)
            {    e.energyNodes.Remove(e.energyNodes.Find(x => x.nodeID == enDatas[i])); }
        }   //red
        foreach (EnergyNodeArea e in s.blueEnergyNodesArea)
        {
            string ns = "Energy Destroy|";
            foreach (EnergyNode n in e.energyNodes)
            {
                if (Vector3.Distance(n.position, s.rEnergySpawnPoint[e.area]) < s.rbyRandomRange * 1.1)
                {
                    ns += n.nodeID.ToString() + '|';
                }
            }
            ns = ns.Trim(new char[] { '|' });
            if (s.clients.Count > 0)
            {
                s.Send(ns, s.reliableChannel, s.clients);
            }
            var enDatas = ns.Split('|');
            for (int i = 1; i < enDatas.Length; i++)
            {   e.energyNodes.Remove(e.energyNodes.Find(x => x.nodeID == enDatas[i])); }
        }   //blue, checked against the red spawn point
        foreach (EnergyNodeArea e in s.yellowEnergyNodesArea)
        {
            string ns = "Energy Destroy|";
            foreach (EnergyNode n in e.energyNodes)
            {
                if (Vector3.Distance(n.position, s.bEnergySpawnPoint[e.area]) < s.rbyRandomRange * 1.1)
                {
                    ns += n.nodeID.ToString() + '|';
                }
            }
            ns = ns.Trim(new char[] { '|' });
            if (s.clients.Count > 0)
            {
                s.Send(ns, s.reliableChannel, s.clients);
            }
            var enDatas = ns.Split('|');
            for (int i = 1; i < enDatas.Length; i++)
            {   e.energyNodes.Remove(e.energyNodes.Find(x => x.nodeID == enDatas[i])); }
        }   //yellow
    }
}
