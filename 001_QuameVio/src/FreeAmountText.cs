/*
 * On Start, passes the comma-formatted FACEBOOK_INCENTIVE_REWARD constant to UpdateText on the
 * same object's Text.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio;

public class FreeAmountText : MonoBehaviour {

	Text m_amount;

	void Start () {
		m_amount = GetComponent<Text>();

		m_amount.UpdateText(string.Empty + Utils.MiscUtils.AddCommasToNumber(GameConstants.ints["FACEBOOK_INCENTIVE_REWARD"]));
	}
}
