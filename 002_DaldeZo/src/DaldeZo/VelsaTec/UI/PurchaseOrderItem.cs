/*
 * Fills one order row from a PaymentInfo: the goods name, the payment time, and the valid-from to
 * valid-to range.
 */
using DaldeZo.VelsaTec.Model;
using TMPro;
using UnityEngine;

namespace DaldeZo.VelsaTec.UI
{
    public class PurchaseOrderItem : MonoBehaviour
    {
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI RegistrationTime;
        public TextMeshProUGUI UsefulLife;


        public void Init(PaymentInfo info)
        {
            TitleText.text = info.goodsName;
            // Each time keeps its first ten characters; a shorter or null string makes Substring
            // throw.
            RegistrationTime.text = info.paymentTime.Substring(0, 10);
            UsefulLife.text = info.validFrom.Substring(0, 10) + "至" + info.validTo.Substring(0, 10);

        }

    }
}
