/*
 * Routes slash-separated link strings to screens. The text is lowercased and split, the first
 * segment picks the shop, leaderboard, gold shop or settings, and the whole segment array is
 * passed on so that screen can read the rest. An empty or unmatched link does nothing. For
 * example, "Shop/Skins" becomes ["shop", "skins"] and goes to ShopGUI.OpenUrl.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using Ralradex.Snake.Client;
using TMPro;

public class SnakeSkinDropRate
{
	public string id;
	public float dropRate;
}

public static class SnakeUrl
{
    public const string Shop = "shop";
    public const string Leaderboard = "ranking";
    public const string GoldShop = "goldshop";
    public const string Settings = "settings";

    static Dictionary<string, int> s_UrlMap = new Dictionary<string, int>()
    {
        { Shop, 0},
        { Leaderboard, 1 },
        { GoldShop, 2 },
        { Settings, 3 },
    };

    public static void OpenURL(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return;
        }
        url = url.ToLower();
        var args = url.Split('/');
        switch (args[0])
        {
            case Shop:
                GameGUI.instance.ShopGUI.OpenUrl(args);
                break;
            case Leaderboard:
                LeaderboardUI.instance.OpenUrl(args);
                break;
            case GoldShop:
                GameGUI.instance.IapGUI.OpenUrl(args);
                break;
            case Settings:
                GameGUI.ShowSettingsGUI(true);
                break;
        }
    }
}
