/*
 * Declares no members; all behavior comes from BaseTutorialController.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class TutorialLevelBlockImputs : BaseTutorialController
	{
	}
}
