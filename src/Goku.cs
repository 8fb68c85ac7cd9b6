using UnityEngine;

/// <summary>
/// Player fighter; all behaviour comes from BaseCharacter, and these overrides only forward to it.
/// </summary>
public class Goku : BaseCharacter {
    // Use this for initialization
    protected override void Awake() {
        base.Awake ();
    }

    protected override void Start() {
        base.Start ();
    }
    
    // Update is called once per frame
    protected override void Update() {
        base.Update ();
        if (isDead) {
            return;
        }
    }

    public override void Die () {
        base.Die ();
    }
}
