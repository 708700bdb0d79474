/// <summary>
/// Picking this up makes the collecting kart jump with strength 1.
/// </summary>
public class JumpItem : PickupItemBase
{
    protected override void OnPickupCollected(KartController kart)
    {
        kart.Jump(1f);
    }
}
