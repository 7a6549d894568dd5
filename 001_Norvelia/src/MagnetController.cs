/*
 * Shows coins appearing on a magnet as its coin count grows, and clears them when the magnet ends.
 * Each layer covers its own range of counts: Start hides every coin and records it as hidden, and
 * IncrementCoinCount adds to the running total and passes it to every layer. A layer reveals
 * random hidden coins according to its AppearanceCurve and never re-hides coins on a lower count.
 * Deactivate hides the layers from last to first, one coin at a time with a short random pause
 * between coins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MagnetController : MonoBehaviour
{
    [System.Serializable]
    public class CoinLayer
    {
        public int startingCoins = 0;
        public int maxCoins = 0;
        public GameObject[] coins = new GameObject[0];
        /// <summary>
        /// Indices into coins of the coins still hidden. Only UpdateCount removes entries, and only
        /// Init refills the list.
        /// </summary>
        List<int> inactiveCoins = new List<int>();

        public AnimationCurve AppearanceCurve = new AnimationCurve();

        public bool doPickupAnimOnEnd = false;
        public float coinHideDelayMin = 0.15f, coinHideDelayMax = 0.25f;

        public void Init()
        {
            inactiveCoins.Clear();
            for (int c = 0; c < coins.Length; c++)
            {
                // Null slots are left out, so they are never revealed.
                if (coins[c] == null) continue;
                coins[c].SetActive(false);
                inactiveCoins.Add(c);
            }
        }

        public void UpdateCount(int newCount)
        {
            // Counts below startingCoins, or more than maxCoins above it, are ignored, and the
            // layer keeps its current coins.
            if (newCount < startingCoins || newCount - startingCoins > maxCoins)
                return;
            // Despite its name, this value is the number of coins that should stay hidden.
            // Example: startingCoins 0, maxCoins 10, a count of 4 and a linear curve give 10 - 0.4
            // * 10 = 6, so random coins are revealed until 6 or fewer remain hidden.
            float visibleSlots = maxCoins - (AppearanceCurve.Evaluate((float)(newCount - startingCoins) / (float)maxCoins) * maxCoins);

            //For the debuggin sake
            DebugConsole.Log("Layer update; CurrrentHidden: " + inactiveCoins.Count + "; UpdateHidden: " + visibleSlots + 
                "; EvaluatedCurve: " + AppearanceCurve.Evaluate((float)(newCount - startingCoins) / (float)maxCoins)
            );

            while (visibleSlots < inactiveCoins.Count && inactiveCoins.Count > 0)
            {
                int index = Random.Range(0, inactiveCoins.Count);

                coins[inactiveCoins[index]].gameObject.SetActive(true);
                inactiveCoins.RemoveAt(index);

                //For the debuggin sake
                DebugConsole.Log("Coin Turned On; CurrentHidden: " + inactiveCoins.Count + "; UpdateHidden: " + visibleSlots);
            }
        }

        /// <summary>
        /// Optionally spawns a pickup effect at each visible coin, then hides them all. It does not
        /// refill inactiveCoins.
        /// </summary>
        public void OnDetach()
        {
            if (doPickupAnimOnEnd)
            {
                for (int c = 0; c < coins.Length; c++)
                {
                    if (coins[c].gameObject.activeSelf)
                    {
                        Rampage_Tools.SpawnParticle("CoinPickUp", coins[c].transform.position, coins[c].transform.rotation);
                    }
                }
            }

            for(int c = 0; c < coins.Length; c++)
            {
                if (coins[c].gameObject.activeSelf)
                {
                    coins[c].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Goes through the coins in random order, visible or not, and waits between each, so the
        /// run length grows with the size of the coins array rather than with how many coins are
        /// showing.
        /// </summary>
        public IEnumerator DelayedEnd()
        {
            List<GameObject> coinList = new List<GameObject>(coins);
            while(coinList.Count > 0)
            {
                int index = Random.Range(0, coinList.Count);

                if (doPickupAnimOnEnd)
                {
                    Rampage_Tools.SpawnParticle("CoinPickUp", coinList[index].transform.position, coinList[index].transform.rotation);
                }
                coinList[index].gameObject.SetActive(false);
                DebugConsole.Log("Removing " + coinList[index]);
                coinList.RemoveAt(index);
                yield return new WaitForSeconds(Random.Range(coinHideDelayMin, coinHideDelayMax));
            }
        }
    }
    public CoinLayer[] Layers = new CoinLayer[0];



    //Count Stuff
    int count = 0;

    void Start()
    {
        for (int c = 0; c < Layers.Length; c++)
        {
            Layers[c].Init();
        }
        count = 0;
    }

    /// <summary>
    /// A negative increment lowers the count, but UpdateCount never hides coins, so fewer coins do
    /// not reappear hidden.
    /// </summary>
    public void IncrementCoinCount(int increment)
    {
        count += increment;
        DebugConsole.Log("Magnet CoinCount Now: " + count + "; Was: " + (count - increment));

        for(int c = 0; c < Layers.Length; c++)
        {
            Layers[c].UpdateCount(count);
        }
    }

    /// <summary>
    /// The coroutine runs on this MonoBehaviour, so it stops if the GameObject is deactivated
    /// before every layer has finished.
    /// </summary>
    public void Deactivate()
    {
        StartCoroutine(DeactivateEnum());
    }

    private IEnumerator DeactivateEnum()
    {
        //Start from the end to throw a good coin curve
        for(int c = Layers.Length - 1; c >= 0; c--)
        {
            // Steps each layer's enumerator by hand and yields its current value, so Unity still
            // honours each WaitForSeconds. A layer only starts after the one before it has hidden
            // all its coins.
            IEnumerator EndDelay = Layers[c].DelayedEnd();
            while (EndDelay.MoveNext()) yield return EndDelay.Current;
        }
    }
}
