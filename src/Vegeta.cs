using UnityEngine;

/// <summary>
/// Fighter whose overrides only forward to BaseCharacter.
/// </summary>
public class Vegeta : BaseCharacter {
    // Use this for initialization
    protected override void Start() {
        base.Start ();
    }

    // Update is called once per frame
    protected override void Update() {
        base.Update ();
    }
}
