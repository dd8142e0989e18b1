/*
 * Passes a fixed coin amount to UIManager.AddCoin whenever AddCoin is invoked.
 */
using UnityEngine;

internal class AddCoins : MonoBehaviour {

    public int amt = 1;

    public void AddCoin() {
        UIManager.AddCoin( amt );
    }
}
