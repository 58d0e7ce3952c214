// The host's part: the lobby's top bar (LobbyTop with its top-up panel and PayLobby items) and the sale of the
// day (SaleControl, SaleBuy). Both belong in the lobby: PayLobby and SaleBuy refresh GameClientLobby's
// resources, and SaleBuy sends a short purse to LobbyTop. The lobby scene's builder calls Build.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class LobbyTopPanel
    {
        /// <summary>Builds the top bar and the sale panel under parent (the lobby's canvas, still inactive).</summary>
        public static void Build(Transform parent)
        {
            // The lobby's own sound source: the main scene's goes with it.
            GameObject sounds = Make.Node("Sounds", parent, false);
            Make.Set(sounds.AddComponent<SoundsManager>(), "UIAudio", sounds.AddComponent<AudioSource>());

            GameObject loading = MenuPanels.Panel("Loading", parent);
            Make.Text("Text", loading.transform, "加载中...");
            GameObject prefabs = Make.Node("Prefabs", parent);
            prefabs.SetActive(false);

            GameObject top = Make.Node("LobbyTop", parent);
            LobbyTop lobbyTop = top.AddComponent<LobbyTop>();
            Make.Button("Pay", top.transform, lobbyTop, "OnClick_Pay");
            GameObject panel = MenuPanels.Panel("PayPanel", top.transform);
            Transform tabs = MenuPanels.Tabs(panel.transform, lobbyTop, "Money", "OnClick_Money", "Gold", "OnClick_Gold");
            Transform items = Make.Node("Items", panel.transform).transform;
            Make.Button("Close", panel.transform, lobbyTop, "OnClick_Exit");
            GameObject item = Make.Image("PayItem", prefabs.transform).gameObject;
            PayLobby pay = item.AddComponent<PayLobby>();
            Make.Set(pay, "Loading", loading);
            MenuPanels.Wire(item, pay, "Pay_btn");
            Make.Set(lobbyTop, "PayPanel", panel);
            Make.Set(lobbyTop, "PayItem", item);
            Make.Set(lobbyTop, "Group_pay", items);
            Make.Set(lobbyTop, "Btn", tabs);
            Make.Set(lobbyTop, "Loading", loading);

            Sale(parent, loading);
            loading.transform.SetAsLastSibling();
        }

        /// <summary>The sale: a tip that opens the panel; the panel's offer (PartID) holds the buy button.</summary>
        static void Sale(Transform parent, GameObject loading)
        {
            GameObject go = Make.Node("Sale", parent);
            SaleControl control = go.AddComponent<SaleControl>();
            GameObject tip = Make.Button("SaleTip", go.transform, control, "OnClick_OpenSalePanel").gameObject;
            GameObject panel = MenuPanels.Panel("SalePanel", go.transform);
            Make.Set(control, "BallIcon", Make.Image("Icon", panel.transform));
            Make.Set(control, "BallNameText", Make.Text("Name", panel.transform));
            Make.Set(control, "SaleText", Make.Text("Discount", panel.transform));
            // The price: 0 money mark, 1 gold mark, 2 the discounted price.
            Transform price = Make.Node("Price", panel.transform).transform;
            Make.Image("Money", price, "money");
            Make.Image("Gold", price, "gold");
            Make.Text("Value", price);
            Make.Set(control, "Icon", price);
            control.accuracyText = Make.Text("Accuracy", panel.transform);
            control.accSlider = Make.Node<Slider>("AccuracyBar", panel.transform);
            control.luckText = Make.Text("Luck", panel.transform);
            control.luckSlider = Make.Node<Slider>("LuckBar", panel.transform);
            control.speedText = Make.Text("Speed", panel.transform);
            control.speedSlider = Make.Node<Slider>("SpeedBar", panel.transform);
            GameObject offer = Make.Node("Offer", panel.transform);
            Make.Set(control, "s_PartID", offer.AddComponent<PartID>());
            GameObject buy = Make.Text("Buy", offer.transform, "购买").gameObject;
            SaleBuy saleBuy = buy.AddComponent<SaleBuy>();
            MenuPanels.Wire(buy, saleBuy, "OnClick_BuyBall");
            Make.Button("Close", panel.transform, panel, "SetActive", "false");
            Make.Set(control, "SalePanel", panel);
            Make.Set(control, "Tips", tip);

            // The purchase's result: its text sits under the first child.
            GameObject result = MenuPanels.Panel("Result", go.transform);
            Make.Text("Text", Make.Node("Box", result.transform).transform);
            Make.Button("Close", result.transform, result, "SetActive", "false");
            Make.Set(saleBuy, "SaleGiftsPanel", panel);
            Make.Set(saleBuy, "TipsPanel", result);
            Make.Set(saleBuy, "Loading", loading);
        }
    }
}
