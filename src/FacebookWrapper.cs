/*
 * Keeps a static reference to the awakened instance; InitCallback, OnHideUnity and LogPurchase
 * have empty bodies, so calling them does nothing.
 */
using UnityEngine;

public class FacebookWrapper : MonoBehaviour
{
    static FacebookWrapper instance;

    void Awake()
    {
        instance = this;
    }

    void InitCallback() 
	{       
	}	

    private void OnHideUnity(bool isGameShown) { }

	public static void LogPurchase(string _id, string _currency, float _amount)
	{
	}
}
