using UnityEngine;
using QuameVio.BubbleShooter;

//popup that has an arrow pointing at a target, similar to a toolTip
public class CloseWithPointerPopup : ClosePopup
{
    [SerializeField]
    private Transform ArrowPlacement;

    //placement for content shown below the arrow
    [SerializeField]
    private Transform BelowArrowPlacement;

    //target in game space for the arrow to point at
    private Transform arrowTarget = null;

    /// <summary>
    /// places the arrow at the the location of the parameter
    /// </summary>
    /// <param name="target">Target.</param>
    public void PlaceArrow(Transform target)
    {
        arrowTarget = target;
    }

    /// <summary>
    /// Follows the target every frame, so the arrow tracks targets that move while the popup is
    /// open.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        //upates the arrow location to point at the target
        if (isOn && ArrowPlacement != null && arrowTarget != null)
        {
            ArrowPlacement.position = arrowTarget.position;
        }
    }

    /// <summary>
    /// Falls back to the popup's own transform when no below-arrow placement is assigned, so
    /// callers never get null.
    /// </summary>
    public Transform GetBelowArrowPlacement
    {
        get
        {
            if (BelowArrowPlacement)
            {
                return BelowArrowPlacement;
            }
            else 
            {
                return this.transform;
            }
        }
    }
}
