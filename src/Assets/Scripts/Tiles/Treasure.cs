/*
 * A chest rolls a gold amount and some items from a level and quality, then hands them over when
 * it is clicked from close by. ChooseTreasure or ReadXml fills m_resources and m_items, and
 * OnMouseUpAsButton passes them to TurnManager.ShowReward, so one of those two must run before the
 * chest opens. Opening it reports a user action, sinks the chest, plays a sound and destroys the
 * object when the sound ends.
 */
using System;
using System.Xml;
using UnityEngine;

// Put on chest.
public class Treasure : InteractiveObject
{
    public bool IsOpen = false;

    public AudioClip SoundOpened;

    TownResources m_resources;
    ItemList m_items;

    protected void Start()
    {
        base.Start();

        SetState(IsOpen);
    }

    /// <summary>
    /// The quality value indexes coins, so it must be 0 to 3.
    /// </summary>
    public void ChooseTreasure(int level, int quality)
    {
        // Coin values.
        float[] coins = { 1, 2, 5, 7.5f }; // gold
        float avgCoin = 50;
        float varCoin = 1.0f / 3f;          //  variation of x% around average.

        // Coins.
        float coinLevel = level * avgCoin * coins[quality];
        // For example, level 2 and quality 1 give 2*50*2 = 200, which is rolled between about 133
        // and 267 gold before the difficulty adjustment.
        float coinValue = MyRandom.Range(coinLevel * (1 - varCoin), coinLevel * (1 + varCoin));
        m_resources = new TownResources { Gold = (int)coinValue };
        m_resources = Game.Difficulty.AdjustResources(m_resources);

        // Items.
        // Stronger item for higher quality.
        // Higher quality = higher chance of more than one item.
        m_items = new ItemList();
        // At quality 1 the chance starts at 0.75 and halves after each roll (0.375, 0.1875).
        // Rolling stops at the first failed roll or at quality + 1 items.
        for (float chance = 0.25f + quality * 0.5f;
            MyRandom.Value <= chance && m_items.Items.Count < quality + 1;
            chance *= 0.5f)
        {
            float t = 0.5f + ((float)quality) / 2;
            // These are integer divisions, so level 2 asks for 0 and 1. The value t is 1.0 at
            // quality 1.
            var item = ItemGenerator.GenerateRandomItem(level / 4, level / 2, t);
            m_items.Items.Add(item);
        }

        Debug.Log("Treasure: (" + quality + ") " + m_resources.Gold + "G, " +
            string.Join(", ", m_items.Items.ConvertAll(i => i.ToString()).ToArray()));
    }

    void SetState(bool state)
    {
        IsOpen = state;
        if (IsOpen)
        {
            transform.Translate(new Vector3(0, -0.2f, 0)); // Animate opening.
            // Disabling the collider stops further clicks on a chest that is already open.
            collider.enabled = false;
        }   
    }

    public override void OnMouseUpAsButton()
    {
        if (TurnManager.CanInteract && !IsOpen)
        {
            // Check Proximity.
            Transform player = Dungeon.Instance.GetActivePlayer();
            Vector3 playerPos = player.position;
            float dist = Vector3.Distance(playerPos, new Vector3(transform.position.x, 0, transform.position.z));
            Debug.Log("Distance " + dist);
            if (dist <= 1.1f)
            {
                // Go - open chest.
                TurnManager.Instance.UserActed();

                Debug.Log("Chest Opened " + transform.position);
                SetState(true);

                TurnManager.Instance.ShowReward("Treasure!", m_resources, m_items.Items, 0, false);
                audio.PlayOneShot(SoundOpened, FlowController.SoundVolume);

                Game.TreasureFound();

                // Destruction waits for the clip's length so the sound is not cut off.
                Destroy(gameObject, SoundOpened != null ? SoundOpened.length : 0f);
            }
            else
            {
                Debug.Log("Chest too far to open " + transform.position);
            }
                
        }
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);

        // The read order must match WriteXml: resources first, then items.
        m_resources = reader.Read<TownResources>();
        m_items = reader.Read<ItemList>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);

        writer.Write<TownResources>(m_resources);
        writer.Write<ItemList>(m_items);
    }
}
