/*
 * Empty MonoBehaviour, used only as a host for static coroutines.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class SonyBackendRunnerHelper : MonoBehaviour
	{
	}
}
