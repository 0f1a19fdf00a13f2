/*
 * Represents a town building that records its type, level and construction turn, deducts its
 * type's maintenance each turn, and draws upgrade and OK buttons when selected. OnSelected either
 * opens the type's dialog and routes that dialog's GUI callback through DefaultBuildingUI, or
 * draws DefaultBuildingUI directly. Upgrades go through TownUI.UpgradeBuilding and are reported to
 * the open dialog. The virtual turn, alliance and upgrade hooks are empty here for derived
 * buildings. ReadXml and WriteXml handle the same three fields in the same order.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

public class Building : IXmlSerializable
    {
        #region Members

        /// <summary>
        /// The type of building this is
        /// </summary>
		public BuildingType Type;

		/// <summary>
		/// The current level of this building (0-indexed)
		/// </summary>
        public int Level;

        /// <summary>
        /// The day this was constructed
        /// </summary>
		public int ConstructionDay;


		protected Town m_town;
		private ButtonInfo m_upgradeBtn;
		protected BuildingDialogUI m_activeDialog;

        #endregion

        #region Lifetime

        /// <summary>
        /// Used when loading from XML; m_town stays null until SetTown is called.
        /// </summary>
        public Building()
        {
            Init();
        }


        public Building( Town town, BuildingType type )
        {
            m_town = town;
            ConstructionDay = Game.World.Turn;
            Type = type;
            Init();
        }

        #endregion

		public void SetTown(Town t)
		{
			m_town = t;
		}

		public Town GetTown()
		{
			return m_town;
		}

		/// <summary>
		/// Built once, on first use, from the first frame of the type's world icon animation, then
		/// reused.
		/// </summary>
		private ButtonInfo UpgradeButton
		{
			get
			{
                if( null == m_upgradeBtn )
                {
                    AnimatedTextureAtlas atlas = FlowController.Instance.WorldTextures;
                    TextureAnimationEntry anim = atlas.FindAnimation( Type.WorldIconName );
                    m_upgradeBtn = GameUI.CreateButtonInfo( "Upgrade", "Upgrade Building", atlas, anim.Frames[0], KeyCommand.None );
                    m_upgradeBtn.Options = GameUI.ButtonOptions.ForceBackground;
                }
                return m_upgradeBtn;
			}
		}

		private void Init()
		{
		}

		public virtual void UpdateTurn()
		{
            // Pay upkeep
            Game.World.Resources -= Type.Maintainance;
		}
		public virtual void NextWorldTurn( WorldParty p )
		{
		}

		public virtual void AllianceChanged( TownAllianceLevel level )
		{
		}

		public virtual void Upgraded()
		{
		}

        /// <summary>
        /// Costs is indexed by level. A Level 1 building with three costs can move to level 2 if
        /// Resources covers Costs[2]; at Level 2, nextLevel is 3 and no upgrade exists.
        /// </summary>
        public bool CanUpgrade()
        {
            int nextLevel = Level + 1;
            return nextLevel < Type.Costs.Length && Game.World.Resources >= Type.Costs[nextLevel];
        }

		public bool HasUpgrade()
		{
			int nextLevel = Level + 1;
			return nextLevel < Type.Costs.Length;
		}





		public virtual bool OnSelected( TownUI ui )
		{
			if( null != Type.Dialog )
			{
				var dlg = UIManager.ShowDialog( Type.Dialog ) as BuildingDialogUI;
				dlg.Building = this;
				dlg.OnGuiCallback = () =>
				{
					if( DefaultBuildingUI( ui ) )
					{
						m_activeDialog = null;
						return true;
					}
					return false;
				};

				m_activeDialog = dlg;

				return true;
			}

            return DefaultBuildingUI( ui );
		}


		/// <summary>
		/// Called on each GUI pass, either directly from OnSelected or from a dialog's callback.
		/// The upgrade button's tooltip shows the next level's cost, and the button receives
		/// CanUpgrade(). Returns the OK button's result.
		/// </summary>
		protected bool DefaultBuildingUI( TownUI ui )
		{
			if (HasUpgrade()) 
			{
				UpgradeButton.ToolInfo = UpgradeButton.Name + "\n" + GameUIEx.GetTreasureDescription(Type.Costs[Level+1]).TrimEnd();
				if (GameUI.Button(320 - GameUI.ButtonWidth - GameUI.ButtonSpacing, 240 - GameUI.ButtonHeight*2- GameUI.ButtonSpacing*2, UpgradeButton, CanUpgrade()))
				{
					if (ui.UpgradeBuilding(this))
					{
						if( null != m_activeDialog )
							m_activeDialog.BuildingUpgraded();
					}
				}
			}
			return GameUI.Button(320 - GameUI.ButtonWidth - GameUI.ButtonSpacing, 240 - GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.OkButton, GameUI.ButtonOptions.ForceBackground);
		}



        #region Serialization

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the type name, level and construction day in the order WriteXml writes them. An
        /// unknown type is logged and leaves Type null, and the remaining fields are still read.
        /// </summary>
        public virtual void ReadXml( XmlReader reader )
        {
            reader.MoveToContent();
            reader.ReadStartElement();

            if( !reader.IsEmptyElement )
            {
                // Common
                string bldType = XmlReaderEx.Read<string>( reader );
                Type = BuildingType.FindType(bldType);
                if( null == Type )
                {
                    UnityEngine.Debug.LogError( "Unknown building type " + bldType );
                }
                Level = XmlReaderEx.Read<int>( reader );
                ConstructionDay = XmlReaderEx.Read<int>( reader );
            }
        }

        // Unity's XmlSerializer read the end tag that ReadXml (and the overrides after it) leave
        void IXmlSerializable.ReadXml( XmlReader reader )
        {
            ReadXml( reader );
            reader.ReadEndElement();
        }

        public virtual void WriteXml( XmlWriter writer )
        {
            XmlWriterEx.Write( writer, Type.Name );
            XmlWriterEx.Write( writer, Level );
            XmlWriterEx.Write( writer, ConstructionDay );
        }

        #endregion
    }
