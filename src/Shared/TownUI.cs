using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Holds the locations for each town lot and the actual building instantiated in that lot
[System.Serializable]
public class TownLot {
    public Vector3 Position;
    public Transform Building;
}

// Controls the display of a town
public class TownUI : MonoBehaviour {

    public TownLot[] LotLocation;

    public Town Town;

    private enum UIMode {
        Default,
        SelectBuilding,
        PlaceBuilding,
        ShowBuilding
    }

    private UIMode m_mode;
    private BuildingType m_currentBuilding;
    private Building m_selectedBuilding;
    private Dictionary<Building, Transform> m_buildingObjects;

    private ButtonInfo m_worldButton;
    private ButtonInfo m_travelButton;

    public int DrawOrder;

    public AudioClip Music;

    public UIDialog FastTravelDialog;

    public WorldTownType TownType {
        // The cast throws if the town's type is not a WorldTownType.
        get { return (WorldTownType)Town.Type; }
    }

    private Transform Background {
        get { return TownType.Background; }
    }

    private void Start() {
        m_mode = UIMode.Default;

        m_worldButton = GameUI.CreateButtonInfo( "Return to World", IconTypes.World );
        m_travelButton = GameUI.CreateButtonInfo( "Fast Travel", IconTypes.Move );
    }

    private void DrawTownStats() {
        GameUI.ShowWorldResources( Game.World.Resources, 320, 0 );
    }

    private void GameModeChanged() {
        if ( Game.CurrentMode == GameMode.Town ) {
            BuildTown();
            FlowController.Instance.PlayMusic( Music );
        } else {
            DestroyTown();
        }
    }

    private bool m_canFastTravel;
    private void CheckFastTravel() {
        bool hasStables = false;
        foreach ( Town t in Game.World.Towns ) {
            // A stable in any town counts. Null entries are skipped because a building list can
            // hold them.
            hasStables = hasStables || t.Buildings.Find( (b => b != null && b.Type.Name == "Stables" ) ) != null;
        }
        bool hasParty = Game.World.FindPartiesInTown( Town ).Count > 0;
        // Only enable travel if there is a party and stables for the trip
        m_travelButton.ToolInfo = "Fast Travel";
        if ( !hasStables ) m_travelButton.ToolInfo = "Fast Travel\nRequires a Stable";
        else if ( !hasParty ) m_travelButton.ToolInfo = "Fast Travel\nNo Party in Town";
        m_canFastTravel = hasParty && hasStables;
    }

    private void DrawDefaultGUI() {

        // This is rechecked on every GUI pass so the button follows changes to stables and
        // parties.
        CheckFastTravel();

        // Start traveling from this town
        if ( GameUI.Button( 320 - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ButtonHeight + GameUI.ButtonSpacing, m_travelButton, m_canFastTravel ? 0 : GameUI.ButtonOptions.Disabled ) ) {

            // Show the selection dialog 
            FastTravelUI dialog = UIManager.ShowDialog( FastTravelDialog ) as FastTravelUI;
            // This runs once the dialog has moved a party. The world view is centred on that party
            // before the mode switch.
            dialog.OnMoved = () => {
                // Selector center the 2d world on the party and go to View state
                WorldUI.Instance.SetView( dialog.SelectedParty.Position );
                Game.SetMode( GameMode.World );
            };

        // Return to World view
        } else if (GameUI.Button(320 - GameUI.ButtonWidth - GameUI.ButtonSpacing, 240 - GameUI.ButtonHeight - GameUI.ButtonSpacing, m_worldButton)) {
            Game.SetMode(GameMode.World);
            return;
        }
    }

    private void OnGUI() {

        // Fog is turned off on every GUI pass while the town is shown.
        RenderSettings.fog = false;

        GameUI.Setup();

        // GUI.depth only applies to GUI calls made during this pass, so it is set before drawing.
        GUI.depth = DrawOrder;

        // Title is town name
        GameUI.CenteredLabel( 160, 16, Town.Name );

        DrawTownStats();

        // Current UI mode
        if ( m_mode == UIMode.Default ) {
            DrawDefaultGUI();

        } else if ( m_mode == UIMode.ShowBuilding && m_selectedBuilding.OnSelected( this ) ) {
            // Return default GUI when building action has done
            // If building was clicked, a screen was displayed
            // and its up the control
            m_selectedBuilding = null;
            m_mode = UIMode.Default;
        }
    }

    // If in normal mode, show the selected building
    public void BuildingSelected( Building b ) {
        // Clicks are ignored while this component is disabled (TabbedBuildingUI disables it while
        // open) or while another building is already being shown.
        if ( enabled && m_mode == UIMode.Default ) {
            m_selectedBuilding = b;
            m_mode = UIMode.ShowBuilding;
        }
    }

    // Destroy any in place town objects
    [ContextMenu("Destroy Town")]
    public void DestroyTown() {
        Transform child = transform;
        while ( child.childCount > 0 ) {
            // DestroyImmediate is needed so childCount drops inside the loop. A deferred Destroy
            // would leave the child in place and the loop would never end. It also works from the
            // editor context menu.
            Object.DestroyImmediate( child.GetChild( 0 ).gameObject );
        }
    }

    // Build town in editor or real thing, but doesn't instantiate anything if game has not started
    [ContextMenu("Build Town")]
    void BuildTown() {
        // The town is always rebuilt from scratch, so any earlier background and buildings are
        // removed first.
        DestroyTown();

        // ensure building lots are set
        LotLocation = new TownLot[TownType.LotPositions.Length];
        // Lots are recreated from the town type each build, one per lot position.
        for ( int i = 0; i < LotLocation.Length; i++ ) {
            LotLocation[i] = new TownLot();
            LotLocation[i].Position = TownType.LotPositions[i];
        }

        // Create background
        Transform background = Instantiate( Background ) as Transform;
        background.parent = transform;

        m_buildingObjects = new Dictionary<Building, Transform>();

        // Create Buildings
        if ( Game.World != null ) {
            // Building i goes on lot i, so the town must not have more buildings than lot
            // positions.
            for ( int i = 0; i < Town.Buildings.Count(); i++ ) {
                Building b = Town.Buildings[i];

                // Instantiate building in correct location
                InstantiateBuilding( b, LotLocation[i] );
            }
        }
    }

    public void InstantiateBuilding( Building b, TownLot lot ) {
        // Unity's bool test on the Transform is also false for an object that has already been
        // destroyed.
        if ( lot.Building ) {
            Object.Destroy( lot.Building.gameObject );
            lot.Building = null;
        }

        // Parts holds one model per level, so Level must be a valid index into it.
        Transform buildingModel = b.Type.Parts[b.Level];
        Transform building = Instantiate( buildingModel, lot.Position, Quaternion.identity ) as Transform;
        building.parent = transform;

        // GetComponentInChildren also checks the root object itself.
        BuildingUI ui = building.GetComponentInChildren<BuildingUI>();
        if ( null == ui ) {
            Debug.LogError( "No BuildingUI found on " + b.Type.name );
            return;
        }
        ui.Building = b;
        lot.Building = building;
        m_buildingObjects[b] = building;

        // Hover ui - outer frame
        BuildingUI hui = building.GetComponent<BuildingUI>();
        // The outer frame is assigned separately for hover handling.
        if ( null != hui ) {
            hui.Building = b;
        }
    }

    // Destory an already instantiated building
    public void DestroyBuilding( Building b ) {
        // The town returns the building that takes the old one's place on the same lot.
        Building replacement = Town.DestroyBuilding( b );
        Transform t;
        if ( m_buildingObjects.TryGetValue( b, out t ) ) {
        }
        // The lot is found by the transform currently placed on it. Single throws unless exactly
        // one lot matches.
        InstantiateBuilding( replacement, LotLocation.Single((TownLot l)=>l.Building==t) );
    }

    // Upgrade building on lot
    public bool UpgradeBuilding( Building b ) {
        if ( b.CanUpgrade() ) {
            Town.UpgradeBuilding( b );
            Transform t;
            if ( m_buildingObjects.TryGetValue( b, out t ) ) {
            }
            // Re-instantiate so the model for the new level replaces the old one. Upgraded is
            // called only after the new model exists.
            InstantiateBuilding( b, LotLocation.Single( ( TownLot l ) => l.Building == t ) );
            b.Upgraded();
            return true;
        }
        return false;
    }
}
