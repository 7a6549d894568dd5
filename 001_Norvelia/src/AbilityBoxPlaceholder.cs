/*
 * Holds an ability box's shatter definition for serialization. Its static Call is hooked to the
 * box's detach callback and picks a weighted random power-up for the player who broke the box.
 * Call sends that ability to the player, broadcasts "Effects" to the box, shows a banner and sets
 * off a blast whose damage is tagged "Explosion_Rampage". Call ignores damage with that tag, so
 * boxes broken by the blast grant nothing. Deserialize must set the definition before FileSize,
 * Serialize or Get is used.
 */
using static Messenger;
using static Messenger.Events;
using Shatter;
using System;
using UnityEngine;

public class AbilityBoxPlaceholder : IDeserialize
{
    /// <summary>
    /// Weighted pool read by Call: an entry's chance is its chooseOdds divided by the sum over all
    /// non-null entries. With the odds here (1, 1, 0, 1), shield, speed and rampage each have a
    /// one-in-three chance, and CoinMagnet is never picked.
    /// </summary>
    public static PowerUpData[] randomAbilityPool = new PowerUpData[]
    {
        new PowerUpData { ability = PowerUpAbility.Invulnerability, chooseOdds = 1, locID = "BoostActive_Shield" },
        new PowerUpData { ability = PowerUpAbility.SpeedBoost, chooseOdds = 1, locID = "BoostActive_Speed" },
        new PowerUpData { ability = PowerUpAbility.CoinMagnet, chooseOdds = 0, locID = "BoostActive_Magnet" },
        new PowerUpData { ability = PowerUpAbility.Rampage, chooseOdds = 1, locID = "BoostActive_Rampage" },
    };

    public class PowerUpData
    {
        public PowerUpAbility ability;
        public float chooseOdds;
        public string sfxLookup;
        public string locID;

    }

    public enum PowerUpAbility
    {
        Invulnerability,
        SpeedBoost,
        CoinMagnet,
        Rampage,
        Random = 0b1111_1111_1111_1111_1111_1111_1111_111
    }

    public string name { get; set; }

    public Definition Box;

    public int FileSize { get { return Box.FileSize; } }

    public static void Call(IMessenger sender, BasicController thisMessenger, string name, EasyDictionary data)
    {
        // Granting happens only when EventBroadcaster.isNetwork is off.
        if (EventBroadcaster.isNetwork)
            return;
        sender = Messenger.Events.Tools.ExtractFirstSender(data, sender);

        if (!(sender is IHavePlayer))
            return;

        string Ability = "";

        string DT = data.Get<string>("DamageType", "");
        // Damage from rampage attacks, including the blast this method sends below, breaks the box
        // without granting anything.
        if (DT == "MiniRampage" || DT == "Explosion_Rampage")
            return;

        PowerUpAbility randomability = PowerUpAbility.Rampage;
        string locID = "";

        float totalOdds = 0;
        for (int i = 0; i < randomAbilityPool.Length; i++)
        {
            if (randomAbilityPool[i] != null)
                totalOdds += randomAbilityPool[i].chooseOdds;
        }

        float rVal = UnityEngine.Random.Range(0, totalOdds);
        float currentOdds = 0;
        // Adds up weights until the running total reaches rVal. With odds 1, 1, 0, 1: rVal 1.4
        // passes Invulnerability (total 1) and stops at SpeedBoost (total 2). rVal 2.5 passes
        // CoinMagnet, whose zero weight leaves the total at 2, and stops at Rampage (total 3). If
        // no entry reaches rVal, the default Rampage stays.
        for (int i = 0; i < randomAbilityPool.Length; i++)
        {
            if (randomAbilityPool[i] != null)
            {
                currentOdds += randomAbilityPool[i].chooseOdds;
                if (currentOdds >= rVal)
                {
                    randomability = randomAbilityPool[i].ability;
                    if (!string.IsNullOrEmpty(randomAbilityPool[i].locID))
                    {
                        locID = randomAbilityPool[i].locID;
                    }
                    break;
                }
            }
        }

        string particle = "";

        switch (randomability)
        {
            case PowerUpAbility.Invulnerability:
                Ability = "Invulnerability";
                particle = "RampageBlast_Green";
                break;
            case PowerUpAbility.SpeedBoost:
                Ability = "SpeedBoost";
                particle = "RampageBlast_Yellow";
                break;
            case PowerUpAbility.CoinMagnet:
                if (Player.Local != null && EventBroadcaster.isNetwork)
                {
                    Ability = "SpeedBoost";
                    particle = "RampageBlast_Yellow";
                }
                else
                {
                    Ability = "CoinMagnet";
                    particle = "RampageBlast_Orange";
                }
                break;
            case PowerUpAbility.Rampage:
                Ability = "InstantRampage";
                particle = "RampageBlast_Red";
                break;
        }

        // Ability is empty only when the chosen value matches no case of the switch.
        if (string.IsNullOrEmpty(Ability))
            return;

        thisMessenger.instance.messenger.SendEvent(sender, RecieveAbility.Build(Ability), null, true);

        if (sender is IHavePlayer)
        {
            // AbilityBoxController.RemoteCall answers this "Effects" broadcast by spawning the
            // pickup particle.
            EventBroadcaster.active.BroadcastWithLocal(thisMessenger.instance, "Effects", 0);
        }

        // spawn text on screen that indicates ability player has just found!
        if (!string.IsNullOrEmpty(locID))
        {
            NotificationBanner.Set(new NotificationBanner.BannerData
            {
                textID = locID,
                minimumLife = 1.5f,
                onExit = () => { },
            });
        }

        if (particle != "")
        {
            // The blast is centred five units above the box and sends rampage-tagged damage within
            // a 40-unit range, with the player passed as sender.
            Vector3 pSpawnPos = thisMessenger.instance.position + Vector3.up * 5f;
            Rampage_Tools.SpawnParticle(particle, pSpawnPos, Quaternion.identity);
            AudioManager.PlaySoundEffect("Abilities_Boom_Big_Boom", pSpawnPos);

            Messenger.Global.SendMessageInRange(pSpawnPos, 40, (IMessenger)(sender as IHavePlayer),
            RecieveDamage.Build(1, pSpawnPos, 40, 20, "Explosion_Rampage"), null, false, false);
        }

    }

    public void Serialize(byte[] stream, ref int index)
    {
        Box.Serialize(stream, ref index);
    }

    public void Deserialize(byte[] stream, ref int index)
    {
        // Reads the definition from the stream and advances index past it; every box definition
        // gets the same fixed name.
        Box = new Shatter.Definition(stream, ref index);
        Box.name = "AbilityBox";
    }

    public Shatter.Definition Get()
    {
        return Box;
    }
}
