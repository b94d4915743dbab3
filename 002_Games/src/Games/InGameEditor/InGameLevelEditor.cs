/*
 * Builds a runtime editing panel from prefab controls: buttons, input fields, toggles, dropdowns,
 * position-list editors, position-pair editors and Vector3 editors. Each Add method instantiates a
 * prefab, wires the caller's callback, parents the control under the buttons-and-fields group and
 * records it in uiDicts under its name. The Get/Set/Reset methods then look the control up by that
 * name; when it is missing they log a warning and return a neutral value (empty string, false,
 * null or Vector3.zero). A name must be added before it can be read or written, and adding an
 * existing name does nothing, so a control is replaced by deleting it first. The whole panel is
 * only active in the Unity Editor with live editing switched on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Games.InGameEditor
{
    public class InGameLevelEditor : MonoBehaviour
    {
        /// <summary>
        /// Only takes effect inside the Unity Editor: IsLiveEditing ANDs it with
        /// Application.isEditor, so a player build always reports false.
        /// </summary>
        [SerializeField] private bool isLiveEditing;

        [SerializeField] private CanvasGroup editorCanvasGroup;
        [SerializeField] private CanvasGroup buttonsAndFieldsCanvasGroup;

        [SerializeField] private Button prefabButton;
        [SerializeField] private InputField prefabInputField;
        [SerializeField] private Toggle prefabToggle;
        [SerializeField] private Dropdown prefabDropdown;
        [SerializeField] private ObjectArrayPositions prefabArrayPositions;
        [SerializeField] private ObjectArrayPositionsPair prefabArrayPositionsPair;
        [SerializeField] private Vector3Editor prefabVector3Editor;

        /// <summary>
        /// Single registry for every control kind, keyed by the name passed to the Add methods.
        /// Because it is shared, a toggle and an input field cannot use the same name: the second
        /// Add returns early.
        /// </summary>
        [SerializeField] private Dictionary<string, GameObject> uiDicts = new Dictionary<string, GameObject>();

        protected void Awake()
        {
            // Activation is decided once here; changing the flag later with SetLiveEditing does
            // not show or hide the panel until Init is called again.
            Init();
        }

        public void Init()
        {
            gameObject.SetActive(IsLiveEditing());
        }

        public void SetLiveEditing(bool active)
        {
            isLiveEditing = active;
        }

        public bool IsLiveEditing()
        {
            return Application.isEditor && isLiveEditing;
        }

        public void OnMinimizedPressed()
        {
            // Flips alpha between fully hidden and fully shown; any alpha other than exactly 0
            // counts as shown and becomes 0.
            buttonsAndFieldsCanvasGroup.alpha = buttonsAndFieldsCanvasGroup.alpha == 0f ? 1f : 0f;
            // Interaction is driven by the current interactable flag, not by alpha, so the two
            // stay in step only if they start in step.
            buttonsAndFieldsCanvasGroup.blocksRaycasts = buttonsAndFieldsCanvasGroup.interactable = !buttonsAndFieldsCanvasGroup.interactable;
        }

        public void AddButton(string buttonName, string label, UnityAction onClicked)
        {
            // A duplicate name is ignored silently: no new button is made and the existing
            // button's label and callback are left as they were.
            if (uiDicts.ContainsKey(buttonName))
            {
                return;
            }

            Button newButton = Instantiate(prefabButton);

            newButton.name = buttonName;
            // The label goes to the first Text found among the button's children.
            newButton.GetComponentInChildren<Text>().text = label;

            // Clearing first means that, of the runtime listeners, onClicked is the only one added
            // by this method.
            newButton.onClick.RemoveAllListeners();
            newButton.onClick.AddListener(onClicked);

            // SetParent keeps the world transform by default, which can leave an odd local scale
            // under the canvas, so the scale is reset to one straight after.
            newButton.transform.SetParent(buttonsAndFieldsCanvasGroup.transform);
            newButton.transform.localScale = Vector3.one;
            newButton.gameObject.SetActive(true);

            uiDicts.Add(buttonName, newButton.gameObject);
        }

        public void SetButtonLabel(string buttonName, string label)
        {
            // Searches the direct children of the group by name rather than uiDicts, and updates
            // every child with that name. A name that is not found changes nothing and logs
            // nothing.
            foreach (Transform child in buttonsAndFieldsCanvasGroup.transform)
            {
                if (child.name == buttonName)
                {
                    Button currentButton = child.GetComponent<Button>();
                    currentButton.GetComponentInChildren<Text>().text = label;
                }
            }
        }

        /// <summary>
        /// size becomes the field's RectTransform sizeDelta. contentType and lineType are applied
        /// to the new field as they are passed in.
        /// </summary>
        public void AddInputField(string textFieldName, 
                                  string placeholderText, 
                                  InputField.ContentType contentType, 
                                  InputField.LineType lineType, 
                                  Vector2 size,
                                  UnityAction<string> onEndEdit)
        {
            if (uiDicts.ContainsKey(textFieldName))
            {
                return;
            }

            InputField newInputField = Instantiate(prefabInputField);

            newInputField.name = textFieldName;

            newInputField.GetComponent<RectTransform>().sizeDelta = size;

            Text[] allTexts = newInputField.GetComponentsInChildren<Text>();
            // The placeholder is found by a child Text named "Placeholder"; if the prefab has
            // none, the placeholder text is left as it is in the prefab.
            foreach (Text anyText in allTexts)
            {
                if (anyText.name == "Placeholder")
                {
                    anyText.text = placeholderText;
                }
            }

            newInputField.onEndEdit.RemoveAllListeners();
            newInputField.onEndEdit.AddListener(onEndEdit);

            newInputField.transform.SetParent(buttonsAndFieldsCanvasGroup.transform);
            newInputField.contentType = contentType;
            newInputField.lineType = lineType;
            newInputField.transform.localScale = Vector3.one;
            newInputField.gameObject.SetActive(true);

            uiDicts.Add(textFieldName, newInputField.gameObject);
        }

        public string GetInputFieldValue(string name)
        {
            // Null covers both an unknown name and a registered object that has no InputField
            // component.
            InputField inputField = uiDicts.ContainsKey(name) ? uiDicts[name].GetComponent<InputField>() : null;
            if (inputField == null)
            {
                Debug.LogWarning("input field with key: " + name + " not found!");
                // An empty result cannot be told apart from a field whose text really is empty;
                // check DoesUIObjectExist if that matters.
                return string.Empty;
            }

            return inputField.text;
        }

        public void SetInputFieldValue(string name, string value)
        {
            InputField inputField = uiDicts.ContainsKey(name) ? uiDicts[name].GetComponent<InputField>() : null;
            if (inputField == null)
            {
                Debug.LogWarning("input field with key: " + name + " not found!");
                return;
            }

            inputField.text = value;
        }

        public void AddToggle(string toggleName, string toggleLabel, bool defaultValue, Vector2 size, UnityAction<bool> valueChanged)
        {
            if (uiDicts.ContainsKey(toggleName))
            {
                return;
            }

            Toggle newToggle = Instantiate(prefabToggle);

            newToggle.name = toggleName;

            newToggle.GetComponentInChildren<Text>().text = toggleLabel;
            newToggle.GetComponent<RectTransform>().sizeDelta = size;
            // isOn is set before valueChanged is attached, so applying the default value never
            // calls the caller's listener.
            newToggle.isOn = defaultValue;

            newToggle.onValueChanged.RemoveAllListeners();
            newToggle.onValueChanged.AddListener(valueChanged);

            newToggle.gameObject.SetActive(true);
            newToggle.transform.SetParent(buttonsAndFieldsCanvasGroup.transform);
            newToggle.transform.localScale = Vector3.one;

            uiDicts.Add(toggleName, newToggle.gameObject);
        }

        public bool GetToggleValue(string name)
        {
            Toggle toggle = uiDicts.ContainsKey(name) ? uiDicts[name].GetComponent<Toggle>() : null;
            if (toggle == null)
            {
                Debug.LogWarning("toggle with key: " + name + " not found!");
                // A missing toggle reads as false, the same as a toggle that is off.
                return false;
            }

            return toggle.isOn;
        }

        public void SetToggleValue(string name, bool value)
        {
            Toggle toggle = uiDicts.ContainsKey(name) ? uiDicts[name].GetComponent<Toggle>() : null;
            if (toggle == null)
            {
                Debug.LogWarning("toggle with key: " + name + " not found!");
                return;
            }

            // Setting isOn goes through the toggle's own setter, so the listener added in
            // AddToggle fires when the value actually changes.
            toggle.isOn = value;
        }

        public void AddDropDown(string dropDownName, string[] values, UnityAction<int> valueChanged)
        {
            if (uiDicts.ContainsKey(dropDownName))
            {
                return;
            }

            Dropdown newDropDown = Instantiate(prefabDropdown);

            newDropDown.name = dropDownName;

            // The prefab's options are discarded and replaced by values, so the index passed to
            // valueChanged is a position in values.
            newDropDown.onValueChanged.RemoveAllListeners();
            newDropDown.onValueChanged.AddListener(valueChanged);

            newDropDown.gameObject.SetActive(true);
            newDropDown.transform.SetParent(buttonsAndFieldsCanvasGroup.transform);
            newDropDown.transform.localScale = Vector3.one;

            newDropDown.ClearOptions();
            newDropDown.AddOptions(new List<string>(values));

            uiDicts.Add(dropDownName, newDropDown.gameObject);
        }

        public void SetDropDownValue(string dropDownName, int index)
        {
            Dropdown dropDown = uiDicts.ContainsKey(dropDownName) ? uiDicts[dropDownName].GetComponent<Dropdown>() : null;
            if (dropDown == null)
            {
                Debug.LogWarning("drop down with key: " + dropDownName + " not found!");
                return;
            }

            // index is passed on as it is; this method does not check it against the option count.
            dropDown.value = index;
        }

        public string GetDropDownValue(string dropDownName)
        {
            Dropdown dropDown = uiDicts.ContainsKey(dropDownName) ? uiDicts[dropDownName].GetComponent<Dropdown>() : null;
            if (dropDown == null)
            {
                Debug.LogWarning("drop down with key: " + dropDownName + " not found!");
                return string.Empty;
            }

            // Returns the option text, not the index; with values {"Easy","Hard"} and value 1 this
            // gives "Hard".
            return dropDown.options[dropDown.value].text;
        }

        public void AddArrayPositionEditor(string positionEditorName, InputField.ContentType type, UnityAction<Vector3[]> valueChanged)
        {
            if (uiDicts.ContainsKey(positionEditorName))
            {
                return;
            }

            ObjectArrayPositions newArrayPosition = Instantiate(prefabArrayPositions);
            newArrayPosition.name = positionEditorName;
            newArrayPosition.gameObject.SetActive(true);
            newArrayPosition.transform.SetParent(buttonsAndFieldsCanvasGroup.transform);
            newArrayPosition.transform.localScale = Vector3.one;
            // The caller's callback is stored on the list editor, which invokes it with the full
            // position array after changes made through the list editor's own handlers.
            newArrayPosition.OnPositionsUpdated = valueChanged;
            // The content type is stored and passed on to every row created afterwards.
            newArrayPosition.SetContentType(type);

            uiDicts.Add(positionEditorName, newArrayPosition.gameObject);
        }

        /// <summary>
        /// positions is a flat list of x,y,z triples, so its length must be a multiple of 3:
        /// {1,2,3,4,5,6} adds rows (1,2,3) and (4,5,6). Rows added this way do not invoke the
        /// update callback.
        /// </summary>
        public void AddPositionsToExistingPositionEditor(string positionEditorName, int[] positions)
        {
            ObjectArrayPositions objectArrayPositions = uiDicts.ContainsKey(positionEditorName) ? uiDicts[positionEditorName].GetComponent<ObjectArrayPositions>() : null;
            if (objectArrayPositions == null)
            {
                Debug.LogWarning("object array positions with key: " + positionEditorName + " not found!");
                return;
            }

            for (int i = 0; i < positions.Length; i += 3)
            {
                objectArrayPositions.AddNewObject(new Vector3(positions[i], positions[i + 1], positions[i + 2]));
            }
        }

        /// <summary>
        /// Same triple layout as the int overload, used for non-integer coordinates.
        /// </summary>
        public void AddPositionsToExistingPositionEditor(string positionEditorName, float[] positions)
        {
            ObjectArrayPositions objectArrayPositions = uiDicts.ContainsKey(positionEditorName) ? uiDicts[positionEditorName].GetComponent<ObjectArrayPositions>() : null;
            if (objectArrayPositions == null)
            {
                Debug.LogWarning("object array positions with key: " + positionEditorName + " not found!");
                return;
            }

            for (int i = 0; i < positions.Length; i += 3)
            {
                objectArrayPositions.AddNewObject(new Vector3(positions[i], positions[i + 1], positions[i + 2]));
            }
        }

        public void AddPositionsToExistingPositionEditor(string positionEditorName, Vector3[] positions)
        {
            ObjectArrayPositions objectArrayPositions = uiDicts.ContainsKey(positionEditorName) ? uiDicts[positionEditorName].GetComponent<ObjectArrayPositions>() : null;
            if (objectArrayPositions == null)
            {
                Debug.LogWarning("object array positions with key: " + positionEditorName + " not found!");
                return;
            }

            // One row per vector, appended after any rows already there.
            for (int i = 0; i < positions.Length; i++)
            {
                objectArrayPositions.AddNewObject(positions[i]);
            }
        }

        public Vector3[] GetArrayPositionsValue(string positionEditorName)
        {
            ObjectArrayPositions objectArrayPositions = uiDicts.ContainsKey(positionEditorName) ? uiDicts[positionEditorName].GetComponent<ObjectArrayPositions>() : null;
            if (objectArrayPositions == null)
            {
                Debug.LogWarning("object array positions with key: " + positionEditorName + " not found!");
                // Unlike the string and bool getters, a missing editor gives null here, so callers
                // must check for it before use.
                return null;
            }

            return objectArrayPositions.GetPositions();
        }

        /// <summary>
        /// Flattens the rows back into x,y,z triples, the inverse of the float overload: rows
        /// (1,2,3) and (4,5,6) give {1,2,3,4,5,6}, length 3 × row count.
        /// </summary>
        public float[] GetArrayPositionsFloatValue(string positionEditorName)
        {
            ObjectArrayPositions objectArrayPositions = uiDicts.ContainsKey(positionEditorName) ? uiDicts[positionEditorName].GetComponent<ObjectArrayPositions>() : null;
            if (objectArrayPositions == null)
            {
                Debug.LogWarning("object array positions with key: " + positionEditorName + " not found!");
                return null;
            }

            Vector3[] gotPositions = objectArrayPositions.GetPositions();
            float[] resultPositions = new float[gotPositions.Length * 3];

            for (int i = 0, j = 0; i < gotPositions.Length; i++, j += 3)
            {
                resultPositions[j] = gotPositions[i].x;
                resultPositions[j + 1] = gotPositions[i].y;
                resultPositions[j + 2] = gotPositions[i].z;
            }

            return resultPositions;
        }

        public void ResetArrayPositionsValue(string positionEditorName, bool shouldUpdate)
        {
            ObjectArrayPositions objectArrayPositions = uiDicts.ContainsKey(positionEditorName) ? uiDicts[positionEditorName].GetComponent<ObjectArrayPositions>() : null;
            if (objectArrayPositions == null)
            {
                Debug.LogWarning("object array positions with key: " + positionEditorName + " not found!");
                return;
            }

            // shouldUpdate decides whether the update callback runs afterwards with an empty
            // array.
            objectArrayPositions.Reset(shouldUpdate);
        }

        public void AddArrayPositionPairEditor(string positionEditorName, InputField.ContentType type, UnityAction<Vector3[]> valueChanged)
        {
            if (uiDicts.ContainsKey(positionEditorName))
            {
                return;
            }

            ObjectArrayPositionsPair newArrayPosition = Instantiate(prefabArrayPositionsPair);
            newArrayPosition.name = positionEditorName;
            newArrayPosition.gameObject.SetActive(true);
            newArrayPosition.transform.SetParent(buttonsAndFieldsCanvasGroup.transform);
            newArrayPosition.transform.localScale = Vector3.one;
            newArrayPosition.OnPositionsUpdated = valueChanged;
            newArrayPosition.SetContentType(type);

            uiDicts.Add(positionEditorName, newArrayPosition.gameObject);
        }

        /// <summary>
        /// positions is read in groups of six: the first three numbers form the first vector of a
        /// pair and the next three the second, so {0,0,0,1,1,1} adds the pair (0,0,0) and (1,1,1).
        /// Its length must be a multiple of 6.
        /// </summary>
        public void AddPositionsToExistingPositionPairEditor(string positionEditorName, int[] positions)
        {
            ObjectArrayPositionsPair objectArrayPositions = uiDicts.ContainsKey(positionEditorName) ? uiDicts[positionEditorName].GetComponent<ObjectArrayPositionsPair>() : null;
            if (objectArrayPositions == null)
            {
                Debug.LogWarning("object array positions with key: " + positionEditorName + " not found!");
                return;
            }

            for (int i = 0; i < positions.Length; i += 6)
            {
                objectArrayPositions.AddNewObject(new Vector3(positions[i], positions[i + 1], positions[i + 2]), new Vector3(positions[i + 3], positions[i + 4], positions[i + 5]));
            }
        }

        public Vector3[] GetArrayPositionsPairValue(string positionEditorName)
        {
            ObjectArrayPositionsPair objectArrayPositions = uiDicts.ContainsKey(positionEditorName) ? uiDicts[positionEditorName].GetComponent<ObjectArrayPositionsPair>() : null;
            if (objectArrayPositions == null)
            {
                Debug.LogWarning("object array positions with key: " + positionEditorName + " not found!");
                return null;
            }

            // Returns whatever the pair editor reports, or null when the name is unknown.
            return objectArrayPositions.GetPositions();
        }

        public void ResetArrayPositionsPairValue(string positionEditorName, bool shouldUpdate)
        {
            ObjectArrayPositionsPair objectArrayPositions = uiDicts.ContainsKey(positionEditorName) ? uiDicts[positionEditorName].GetComponent<ObjectArrayPositionsPair>() : null;
            if (objectArrayPositions == null)
            {
                Debug.LogWarning("object array positions with key: " + positionEditorName + " not found!");
                return;
            }

            objectArrayPositions.Reset(shouldUpdate);
        }

        public void AddVector3Editor(string vector3EditorName, UnityAction onEndEdit)
        {
            if (uiDicts.ContainsKey(vector3EditorName))
            {
                return;
            }

            Vector3Editor newVector3Editor = Instantiate(prefabVector3Editor);
            newVector3Editor.name = vector3EditorName;
            // The callback is added with += rather than by replacing existing listeners.
            newVector3Editor.onEndEdit += onEndEdit;
            newVector3Editor.gameObject.SetActive(true);
            newVector3Editor.transform.SetParent(buttonsAndFieldsCanvasGroup.transform);
            uiDicts.Add(vector3EditorName, newVector3Editor.gameObject);
        }

        public Vector3 GetVector3EditorValue(string vector3EditorName)
        {
            Vector3Editor vector3Editor = uiDicts.ContainsKey(vector3EditorName) ? uiDicts[vector3EditorName].GetComponent<Vector3Editor>() : null;
            if (vector3Editor == null)
            {
                Debug.LogWarning("vector3 editor with key: " + vector3EditorName + " not found!");
                // A missing editor reads as Vector3.zero, the same as a real zero vector.
                return Vector3.zero;
            }

            return vector3Editor.GetVector3();
        }

        public void SetVector3EditorValue(string vector3EditorName, Vector3 val)
        {
            Vector3Editor vector3Editor = uiDicts.ContainsKey(vector3EditorName) ? uiDicts[vector3EditorName].GetComponent<Vector3Editor>() : null;
            if (vector3Editor == null)
            {
                Debug.LogWarning("vector3 editor with key: " + vector3EditorName + " not found!");
                return;
            }

            vector3Editor.SetInputFields(val);
        }

        public void DeleteExistingUIObject(string uiName)
        {
            if (uiDicts.ContainsKey(uiName))
            {
                GameObject existingGameObject = uiDicts[uiName];
                // The entry is removed before Destroy, which Unity defers to the end of the frame,
                // so the same name can be added again at once without the early return in the Add
                // methods.
                uiDicts.Remove(uiName);
                Destroy(existingGameObject.gameObject);
            }
            else
            {
                Debug.LogWarning("UI Object with with key: " + uiName + " not found! cannot delete object!");
            }
        }

        public bool DoesUIObjectExist(string uiName)
        {
            return uiDicts.ContainsKey(uiName);
        }

        /// <summary>
        /// Hides or shows the whole editor canvas group, unlike OnMinimizedPressed, which only
        /// toggles the controls area.
        /// </summary>
        public void SetEditorCanvasVisible(bool isVisible)
        {
            editorCanvasGroup.alpha = isVisible ? 1f : 0f;
            editorCanvasGroup.interactable = editorCanvasGroup.blocksRaycasts = isVisible ? true : false;
        }
    }
}
