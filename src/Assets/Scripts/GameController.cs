/*
 * On Awake, calls ItemGenerator's item getters, then starts the game through FlowController.
 */
using UnityEngine;
using DungeonGenerator;

public class GameController : MonoBehaviour {
    private void Awake() {
        ItemGenerator.GetAllItems();
        
        
        ItemGenerator.GetItems();

        FlowController.Instance.StartGame();
    }
}
