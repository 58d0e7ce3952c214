/*
 * Fills the sale panel for one discounted ball. Start hides the panel, shows the tips object and
 * asks GameUserData.GetProducts for the sale part and its discount factor. ReadSaleBall shows the
 * icon, name, discount label and discounted price. It also writes the price and currency into
 * s_PartID for SaleBuy to use, and fills the stat lines from the game database.
 * OnClick_OpenSalePanel swaps the tips object for the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaleControl : MonoBehaviour
{
    /// <summary>
    /// Slider maxima. Each bar shows the stat divided by its maximum, so a luck of 3 fills half the
    /// bar.
    /// </summary>
    private const float ACC_MAX = 100;
    private const float LUC_MAX = 6;
    private const float SPE_MAX = 100;
    [SerializeField]
    private Text SaleText;
    [SerializeField]
    private Text BallNameText;
    [SerializeField]
    private Text PropertyText;
    [SerializeField]
    private Transform Icon;
    [SerializeField]
    private Image BallIcon;
    [SerializeField]
    private PartID s_PartID;
    [SerializeField]
    private GameObject SalePanel;
    [SerializeField]
    private GameObject Tips;
    public Text accuracyText, luckText, speedText;
    public Slider accSlider, luckSlider, speedSlider;

    private void Start()
    {
        SalePanel.SetActive(false);
        Tips.SetActive(true);

        StartCoroutine(GameUserData.instance.GetProducts(ReadSaleBall));
    }


    /// <summary>
    /// Rounds the factor to two places before use. For example, 0.856 becomes 0.86 and the label
    /// shows 8.6. An empty part name changes nothing.
    /// </summary>
    private void ReadSaleBall(GameUserData.Part part, float sale)
    {
        if (part.name != string.Empty)
        {
            float SaleNumber = float.Parse(sale.ToString("f2"));
            GameAvatarDatabase database = GameAvatarSystem.database;
            GameDatabase _database = GameServerData.instance.database;
            PartID partID = s_PartID;


            GameAvatarDatabase.Part avatarPart = database.parts[part.name];
            BallIcon.sprite = avatarPart.sprite;
            BallNameText.text = avatarPart.name;
            SaleText.text = (SaleNumber * 10).ToString("f1") + "折";
            // A positive money price makes this a money item; otherwise the gold price is used.
            // Example: a money price of 1000 at a factor of 0.86 shows and stores 860.
            if (part.money > 0)
            {
                Icon.GetChild(0).gameObject.SetActive(true);
                Icon.GetChild(1).gameObject.SetActive(false);
                Icon.GetChild(2).GetComponent<Text>().text = (part.money * SaleNumber).ToString("f0");
                partID.Value = part.money * SaleNumber;
                partID.shopType = PartID.ShopType.Ball;
            }
            else
            {
                Icon.GetChild(0).gameObject.SetActive(false);
                Icon.GetChild(1).gameObject.SetActive(true);
                Icon.GetChild(2).GetComponent<Text>().text = (part.gold * SaleNumber).ToString("f0");
                partID.Value = part.gold * SaleNumber;
                partID.shopType = PartID.ShopType.highBall;
            }

            GameDatabase.Part _part;
            // Stats are filled only for parts the game database knows. For other parts, the price
            // is still shown but the stat lines keep their previous content.
            if (_database.parts.TryGetValue(part.name, out _part))
            {
                WriteProperty(_part.accuracy, accuracyText, accSlider, ACC_MAX, "精准度: +");
                WriteProperty(_part.luck, luckText, luckSlider, LUC_MAX, "幸运值: +");
                WriteProperty(_part.speed, speedText, speedSlider, SPE_MAX, "出手速度: +");
            }
            else
            {
                return;
            }
        }
        else
        {
            return;
        }

    }

    /// <summary>
    /// Hides the text line for values of zero or less. The slider still receives value / MaxValue,
    /// so a negative value gives a negative fill, which the Slider clamps to its minimum.
    /// </summary>
    private void WriteProperty(float value, Text property, Slider slider, float MaxValue, string proName)
    {

        string text;
        float fill = 0;
        if (value > 0)
        {
            text = proName + value;
            property.gameObject.SetActive(true);
        }
        else
        {
            text = null;
            property.gameObject.SetActive(false);
        }
        property.text = text;

        if (slider != null)
        {
            fill = value / MaxValue;
            slider.value = fill;
        }

    }

    public void OnClick_OpenSalePanel()
    {
        Tips.SetActive(false);
        SalePanel.SetActive(true);
    }

}
