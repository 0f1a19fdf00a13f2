using UnityEngine;

public class Fountain : AdventureDialog
{
	private bool m_interacting = false;
	private float m_hue;
	private Material m_waterMaterial;

	public float ColorChangeRate;
	public FountainType FountainType;

	protected void Start()
	{
        base.Start();
        Active = false;
        Options = new string[2] { "Leave", "Drink" };
        Title = "Magic Fountain";
        Text = "You have found a magic fountain, the liquid has a strange glow.\n\nDo you drink from it?";

		// Starts from MyRandom.Value; Update then advances the hue in degrees.
		m_hue = MyRandom.Value;
		// Requires the first child's renderer to have at least two materials; index 1 is taken as
		// the water.
		m_waterMaterial = transform.GetChild(0).renderer.materials[1];
		switch (FountainType)
		{
			case FountainType.Health:
				m_waterMaterial.color = new Color(1.0f, 0.0f, 0.0f, 0.8f);
				break;
			case FountainType.Magic:
				m_waterMaterial.color = new Color(0.0f, 0.0f, 1.0f, 0.8f);
				break;
		}
	}

	/// <summary>
	/// h is in degrees [0, 360) and s, v are in 0..1, split into six 60-degree sectors. Example: h
	/// 90, s 1, v 0.8 gives dH 1.5, i 1, F 0.5, Q 0.4, so the colour is (0.4, 0.8, 0).
	/// </summary>
	private Color HSV2Color(float h, float s, float v)
    {
        Color color = new Color(0, 0, 0, 1);
        // Zero saturation gives grey only when h is NaN, otherwise black.
        if (s <= 0)
        {
            if (float.IsNaN(h))
            {
                color.r = v;
                color.g = v;
                color.b = v;
                return color;
            }
            color.r = 0;
            color.g = 0;
            color.b = 0;
            return color;
        }
        //Hue
        float dH = h;
        // Exactly 360 wraps to 0. The default case absorbs any sector index above 5.
        if (dH >= 360)
            dH = 0;
        dH /= 60;
        long i = (long)dH;
        float F = dH - i;
        //Darkness
        float dlP = (v * (1 - s));
        float dlQ = (v * (1 - s * F));
        float dlT = (v * (1 - s * (1 - F)));
        switch (i)
        {
            case 0:
                color.r = v;
                color.g = dlT;
                color.b = dlP;
                break;
            case 1:
                color.r = dlQ;
                color.g = v;
                color.b = dlP;
                break;
            case 2:
                color.r = dlP;
                color.g = v;
                color.b = dlT;
                break;
            case 3:
                color.r = dlP;
                color.g = dlQ;
                color.b = v;
                break;
            case 4:
                color.r = dlT;
                color.g = dlP;
                color.b = v;
                break;
            case 5:
            default:
                color.r = v;
                color.g = dlP;
                color.b = dlQ;
                break;
        }
        return color;
    }

	protected override void Choice(string choice)
	{
		if (choice == "Ok")
		{
			Transform player = Dungeon.Instance.GetActivePlayer();
			Party party = player.GetComponent<PartyComponent>().Party;

			switch(FountainType)
			{
				case FountainType.Stats:
					Attribute[] attributes = new Attribute[]{ Attribute.Strength, Attribute.Endurance, Attribute.Intelligence, Attribute.Speed, Attribute.Will, Attribute.Agility };
					// The +30 centres each attribute on its 60-degree sector. Example: hue 100
					// gives angle 130 and index 2 (Intelligence). That yields range -20, magnitude
					// -4 and stat -2. Hue 120 gives range 0 and stat +6, so stat runs from -6 to
					// +6.
					float angle = m_hue + 30.0f;
					while (angle >= 360.0f)
						angle -= 360.0f;
					int indexFrom = (int)(angle / 60.0f);

					Attribute attribute = attributes[indexFrom];
					float range = (int)angle - indexFrom * 60 - 30;
					int magnitude = Mathf.FloorToInt(range / 5.0f);
					int stat = 6 - Mathf.Abs(magnitude) * 2;
					// A zero change is turned into +1; this happens at magnitude 3 or -3.
					if (stat == 0)
					{
						stat = 1;
					}
					
					foreach (var member in party.LivingMembers)
					{
						int value = member.BaseAttributes.GetAttribute(attribute);
						value += stat;
						// The attribute never drops below 0.
						value = Mathf.Max(0, value);
						member.BaseAttributes.SetAttribute(attribute, value);
						member.UpdateStats();

						MessageLog.AddMessage(member.Name + " is changed, " + attribute.ToString() + " " + stat.ToString("+#;-#;0,3"));
					}
					break;
				case FountainType.Health:
					foreach (var member in party.LivingMembers)
					{
						member.Stats.HP = member.Stats.MaxHP;
						MessageLog.AddMessage(member.Name + " is refreshed");
					}
					break;
				case FountainType.Magic:
					foreach (var member in party.LivingMembers)
					{
						member.Stats.MP = member.Stats.MaxMP;
						MessageLog.AddMessage(member.Name + " is recharged");
					}
					break;
			}

			DestroyObject(gameObject);
		}

		// Runs for every answer, so the colour cycle resumes even on "Leave".
		m_interacting = false;
        Active = false;
    }

	private void Update()
	{
		// The colour freezes while the dialog is open, so Choice uses the hue the player saw.
		if (!m_interacting)
		{
            // Speed wobbles by up to 0.5 around ColorChangeRate, with a phase taken from position,
            // so fountains drift out of step.
            float speed = ColorChangeRate + 0.5f * Mathf.Sin(Time.time + transform.position.x * (transform.position.y + 1.0f));
            m_hue += speed * Time.deltaTime;
            // Keeps the hue in [0, 360) for HSV2Color and for the sector lookup in Choice.
            while (m_hue >= 360.0f)
            {
                m_hue -= 360.0f;
            }
            Color newColor = HSV2Color(m_hue, 1.0f, 0.8f);

            switch (FountainType)
            {
                case FountainType.Stats:
                    newColor.a = 0.8f;
                    m_waterMaterial.color = newColor;
                    break;
                // Health and Magic keep the fixed colours set in Start.
                case FountainType.Health:
                    //Red
                    break;
                case FountainType.Magic:
                    //Blue
                    break;
            }
		}
	}

    public override void OnMouseUpAsButton()
    {
        if (!Active && TurnManager.CanInteract)
        {
			Transform player = Dungeon.Instance.GetActivePlayer();

			Vector3 position = player.position;
			float distance = Vector3.Distance(position, new Vector3(transform.position.x, 0.0f, transform.position.z));
			Debug.Log("Distance " + distance);
			// 0.4 means the player must stand on the fountain's own cell.
			if (distance < 0.4f)
			{
                m_interacting = true;
                TurnManager.Instance.ShowDialogYesNo(Title, Text, Choice);
			}
			else
			{
				Debug.Log("Too far to act " + transform.position);
			}
        }
    }
}
