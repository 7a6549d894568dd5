/*
 * On Start, picks one entry from canSpawn at random, weighted by spawnOdds, and places its
 * collectable prefab as a child at this object's position.
 */
using UnityEngine;

public class SurpriseBoxSpawner : MonoBehaviour
{
    [System.Serializable]
    public class SpawnData
    {
        public string resource;
        public float spawnOdds;
    }
    
    public SpawnData[] canSpawn = new SpawnData[0];

    void Start()
    {
        float odds = 0f;
        for (int i = 0; i < canSpawn.Length; i++)
        {
            odds += (canSpawn[i].spawnOdds);
        }
        float random = Random.Range(0f, odds);
        float cur = 0f;
        // With weights 1 and 3 the total is 4. A draw of 2.5 is above the first running total, 1,
        // but not the second, 4, so the second entry spawns. If every weight is 0, the first entry
        // is chosen.
        for (int i = 0; i < canSpawn.Length; i++)
        {
            cur += (canSpawn[i].spawnOdds);
            if (cur >= random)
            {
                GameObject resource = Resources.Load<GameObject>("WB/Collectables/" + canSpawn[i].resource);
                // If the resource is missing nothing spawns, and the loop still stops.
                if (resource)
                {
                    GameObject instance = GameObject.Instantiate(resource);
                    instance.transform.position = this.transform.position;
                    instance.transform.parent = this.transform;
                    instance.transform.localRotation = Quaternion.identity ;
                }
                break;
            }
        }
    }
    

    // Update is called once per frame
    void Update()
    {

    }
}
