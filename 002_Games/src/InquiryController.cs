/*
 * Runs a contact form. Each time the object is enabled, it clears the fields and refills the
 * reason dropdown with four localized entries. On send, it validates the input and either shows an
 * error popup or maps the dropdown index to a fixed kind string. It then posts name, mail, kind
 * and message to the "contact" endpoint in a coroutine. The sub-loading indicator is switched on
 * at the start of a send and switched off on both the error path and after the request returns.
 * The done popup appears only for a request that was not cancelled.
 */
using System.Collections;
using System.Collections.Generic;
using Monster.HTTP;
using Monster.Utils;
using UnityEngine;
using UnityEngine.UI;

public class InquiryController : MonoBehaviour
{
    [SerializeField]
    private InputField nameField;
    [SerializeField]
    private InputField emailField;
    [SerializeField]
    private InputField bodyField;
    [SerializeField]
    private Dropdown typeDropdown;
    [SerializeField]
    private GameObject donePopup;
    [SerializeField]
    private Text errorMessage;
    [SerializeField]
    private GameObject errorPopup;

    void OnEnable()
    {
        donePopup.SetActive(false);
        nameField.text = string.Empty;
        emailField.text = string.Empty;
        bodyField.text = string.Empty;

        typeDropdown.options.Clear();

        // Runs for i = 1 to 4, which fills keys contactReason1 to contactReason4, so dropdown
        // indices 0 to 3 line up with those keys.
        for (int i = 1; i < 5; i++)
        {
            typeDropdown.options.Add(new Dropdown.OptionData(I2.Loc.LocalizationManager.GetTranslation("contactReason" + i)));
        }
    }


    IEnumerator SendData(string name, string mail, string kind, string body)
    {
        WWWManager manager = WWWManager.Instance;
        IDictionary<string, string> content = new Dictionary<string, string>();
        content.Add("name", name);
        content.Add("mail", mail);
        content.Add("kind", kind);
        content.Add("message", body);
        yield return manager.SendData(content, "contact");
        // The indicator is cleared whether or not the request was cancelled. Only the success
        // popup depends on the result.
        MonsterSceneLoader.Instance.LoadingSub(false);

        if (!manager.Cancelled())
        {
            donePopup.SetActive(true);
        }
    }

    public void OnClickSendBtn()
    {
        // Loading is switched on before validation, so the error branch below must switch it off
        // again.
        MonsterSceneLoader.Instance.LoadingSub(true);
        string name = nameField.text;
        string mail = emailField.text;
        string body = bodyField.text;

        if (HasError(name, mail, body))
        {
            errorMessage.text = I2.Loc.LocalizationManager.GetTranslation("inquiryError");
            errorPopup.SetActive(true);
            MonsterSceneLoader.Instance.LoadingSub(false);
        } else
        {
            int dropdownValue = typeDropdown.value;
            // Index 0 and index 2 get their own kind text. Every other index, including 1 and 3,
            // keeps this default.
            string kind = "その他";

            if (dropdownValue == 0)
            {
                kind = "ゲームの内容や使い方について"; 
            } else if (dropdownValue == 2)
            {
                kind = "有料アイテムの購入等について";
            }

            StartCoroutine(SendData(name, mail, kind, body));
        }
    }

    /// <summary>
    /// Returns true at the first failed check, in this order: blank name, name rejected by
    /// TextSanitizer, blank email, email rejected by Validation.IsEmail, negative dropdown index.
    /// The body argument takes no part in the checks.
    /// </summary>
    bool HasError(string name, string email, string body)
    {
        IList<string> errorList = new List<string>();
        TextSanitizer sanitizer = new TextSanitizer();

        if (string.IsNullOrEmpty(name) || Validation.IsNullOrWhiteSpace(name))
        {
            return true;
        }

        if (!sanitizer.IsClean(name))
        {
            return true;
        }

        if (string.IsNullOrEmpty(email) || Validation.IsNullOrWhiteSpace(email))
        {
            return true;
        }

        if (!Validation.IsEmail(email))
        {
            return true;
        }

        // A negative dropdown index means no reason is selected.
        if (typeDropdown.value < 0)
        {
            return true;
        }

        return false;
    }
}
