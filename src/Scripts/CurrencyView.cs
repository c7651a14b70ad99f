/*
 * Shows the latest exchange rates and the balance converted into each currency. It updates text
 * fields from CurrencyController events, subscribing in OnEnable and unsubscribing in OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrencyView : MonoBehaviour
{
    [SerializeField]
    CurrencyController controller;

    [SerializeField]
    Text[] exchangeTexts;
    [SerializeField]
    Text[] balanceTexts;

    void UpdateExchangeTexts(CurrencyController.ExchangeRates rates)
    {
        float[] exchangeValues = new float[6] { rates.USD, rates.EUR, rates.GBP, rates.CHF, rates.CNY, rates.JPY };

        for (int i = 0; i < exchangeValues.Length; i++)
        {
            exchangeTexts[i].text = exchangeValues[i].ToString();
        }
    }

    void UpdateBalanceTexts(float balance)
    {
        float[] exchangeValues = new float[6] { controller.exchangeRates.USD, controller.exchangeRates.EUR, controller.exchangeRates.GBP, controller.exchangeRates.CHF, controller.exchangeRates.CNY, controller.exchangeRates.JPY };

        for (int i = 0; i < exchangeValues.Length; i++)
        {
            // Uses the rates last stored on the controller. With a balance of 2 and a USD rate of
            // 3.5, the first text shows "7.00".
            balanceTexts[i].text = (balance * exchangeValues[i]).ToString("F");
        }
    }

    void OnEnable()
    {
        controller.OnExchangeReceived.AddListener(UpdateExchangeTexts);
        controller.OnBalanceUpdated.AddListener(UpdateBalanceTexts);
    }

    void OnDisable()
    {
        controller.OnExchangeReceived.RemoveListener(UpdateExchangeTexts);
        controller.OnBalanceUpdated.RemoveListener(UpdateBalanceTexts);
    }
}
