/*
 * On Start, loads the level_segmented level from Resources into the assigned bubbleShooter, then
 * calls Init, Load and StartGame in that order.
 */
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;

namespace QuameVio.ZallaVan
{
    public class SegmentedBubbleShooterInitializer : UnityEngine.MonoBehaviour
    {
        public QuameVio.BubbleShooter.BubbleShooter bubbleShooter;

        private void Start()
        {
            ILevelData levelData = BubbleShooter.LevelLoader.Instance.LoadFromResources("level_segmented");
            bubbleShooter.Init();
            bubbleShooter.Load(levelData);
            bubbleShooter.StartGame();
        }
    }
}
