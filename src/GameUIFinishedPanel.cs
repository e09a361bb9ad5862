using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;



/// <summary>
/// Start and Update are both empty, so this component does nothing at runtime.
/// </summary>
public class GameUIFinishedPanel : MonoBehaviour {
    // Start is called before the first frame update
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }
}
