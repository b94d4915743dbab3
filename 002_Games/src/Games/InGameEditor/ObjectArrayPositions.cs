/*
 * Edits an ordered list of Vector3 values, with one PositionEditor row per value created from a
 * prefab under rootPositionEditor. The positionEditors list holds the data order, and GetPositions
 * reads it to build the array sent to OnPositionsUpdated. Code fills rows through AddNewObject
 * without notifying, while the add-button handler, deletion and input-field edits do notify. The
 * public handlers OnInputFieldsUpdated, OnDeletedItem and ChangeIndex each take a row, and every
 * new row is given a reference to this component. Update also provides Tab navigation between
 * selectables.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Games.InGameEditor
{
    public class ObjectArrayPositions : MonoBehaviour
    {
        [SerializeField] private GameObject prefabPositionEditor;
        [SerializeField] private Transform rootPositionEditor;
        [SerializeField] private Button buttonAddNewObject;
        [SerializeField] private List<PositionEditor> positionEditors = new List<PositionEditor>();

        /// <summary>
        /// Cached from EventSystem.current in Start, and used by the Tab handling in Update.
        /// </summary>
        private EventSystem eventSystem = null;
        private InputField.ContentType contentType;

        public UnityAction<Vector3[]> OnPositionsUpdated { get; set; }

        private void Start()
        {
            eventSystem = EventSystem.current;
        }

        private void Update()
        {
            // Tab moves focus to the selectable to the right of the current one. When there is
            // none, focus wraps to the first entry of Selectable.allSelectables.
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                if (eventSystem.currentSelectedGameObject != null)
                {
                    Selectable nextSelectable = eventSystem.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnRight();
                    if (nextSelectable != null)
                    {
                        InputField nextInputField = nextSelectable.GetComponent<InputField>();
                        if (nextInputField != null)
                        {
                            // The simulated click puts the input field into text-editing mode
                            // rather than only selecting it.
                            nextInputField.OnPointerClick(new PointerEventData(eventSystem));
                        }

                        eventSystem.SetSelectedGameObject(nextSelectable.gameObject, new BaseEventData(eventSystem));
                    }
                    else
                    {
                        nextSelectable = Selectable.allSelectables[0];
                        eventSystem.SetSelectedGameObject(nextSelectable.gameObject, new BaseEventData(eventSystem));
                    }
                }
            }
        }

        public void SetContentType(InputField.ContentType type)
        {
            // Applies only to rows created after this call; existing rows keep their content type.
            contentType = type;
        }

        public void AddNewObject(Vector3 position)
        {
            // Used by code to load values, so unlike OnAddNewObject it does not invoke
            // OnPositionsUpdated.
            PositionEditor newPositionEditor = Instantiate(prefabPositionEditor, Vector3.zero, Quaternion.identity).GetComponent<PositionEditor>();
            newPositionEditor.transform.SetParent(rootPositionEditor);
            newPositionEditor.gameObject.SetActive(true);
            newPositionEditor.ObjectArrayPositions = this;
            positionEditors.Add(newPositionEditor);
            // The label is 1-based: the first row shows 1.
            newPositionEditor.SetTextIndex(positionEditors.Count);
            // Each new row becomes the first child, then the add button is moved in front of it,
            // so the hierarchy reads button, newest row, …, oldest row: the reverse of the list
            // order.
            newPositionEditor.transform.SetAsFirstSibling();
            buttonAddNewObject.transform.SetAsFirstSibling();
            newPositionEditor.transform.localScale = Vector3.one;
            newPositionEditor.SetInputFields(position);
            newPositionEditor.SetContentType(contentType);
        }

        public void OnAddNewObject()
        {
            PositionEditor newPositionEditor = Instantiate(prefabPositionEditor, Vector3.zero, Quaternion.identity).GetComponent<PositionEditor>();
            newPositionEditor.transform.SetParent(rootPositionEditor);
            newPositionEditor.gameObject.SetActive(true);
            newPositionEditor.ObjectArrayPositions = this;
            positionEditors.Add(newPositionEditor);
            newPositionEditor.SetTextIndex(positionEditors.Count);
            newPositionEditor.transform.SetAsFirstSibling();
            buttonAddNewObject.transform.SetAsFirstSibling();
            newPositionEditor.transform.localScale = Vector3.one;
            // The new row starts with the previous last row's value (Count - 2, because the new
            // row is already in the list), or zero if it is the only row. After a row (1,2,3), the
            // next one also starts at (1,2,3).
            newPositionEditor.SetInputFields(positionEditors.Count == 1 ? Vector3.zero : positionEditors[positionEditors.Count - 2].GetPosition()); 
            newPositionEditor.SetContentType(contentType);

            if (OnPositionsUpdated != null)
            {
                OnPositionsUpdated.Invoke(GetPositions());
            }
        }

        public void OnInputFieldsUpdated()
        {
            if (OnPositionsUpdated != null)
            {
                OnPositionsUpdated.Invoke(GetPositions());
            }
        }

        public void OnDeletedItem(PositionEditor deleteCandidate)
        {
            // Removing from the list before destroying keeps GetPositions from reading the deleted
            // row.
            positionEditors.Remove(deleteCandidate);
            Destroy(deleteCandidate.gameObject);

            // Renumbers the remaining rows 1..n in list order, so the labels have no gaps after a
            // deletion.
            for (int i = 0; i < positionEditors.Count; i++)
            {
                PositionEditor positionEditor = positionEditors[i];
                positionEditor.SetTextIndex(i + 1);
            }

            if (OnPositionsUpdated != null)
            {
                OnPositionsUpdated.Invoke(GetPositions());
            }
        }

        /// <summary>
        /// Moves a value by swapping it with a neighbour's value, not by moving the row objects, so
        /// labels and hierarchy stay unchanged. isUp goes to the next list entry. With values
        /// [A,B,C], ChangeIndex(rowB, true) gives [A,C,B]. At either end of the list it does
        /// nothing.
        /// </summary>
        public void ChangeIndex(PositionEditor editor, bool isUp)
        {
            for (int i = 0; i < positionEditors.Count; i++)
            {
                if (positionEditors[i] == editor)
                {
                    int destinationIndex = -1;
                    if (isUp)
                    {
                        destinationIndex = i + 1;
                        if (destinationIndex >= positionEditors.Count)
                        {
                            return;
                        }
                    }
                    else
                    {
                        destinationIndex = i - 1;
                        if (destinationIndex < 0)
                        {
                            return;
                        }
                    }

                    Vector3 destinationPosition = positionEditors[destinationIndex].GetPosition();
                    positionEditors[destinationIndex].SetInputFields(positionEditors[i].GetPosition());
                    positionEditors[i].SetInputFields(destinationPosition);
                }
            }
        }

        public IEnumerator EnumReorderEditors()
        {
            // Detaches every child, then reparents the rows in list order and puts the add button
            // first. The hierarchy ends up as button, list[0], list[1], …
            rootPositionEditor.transform.DetachChildren();

            for(int i = 0; i < positionEditors.Count; i++)
            {
                positionEditors[i].transform.SetParent(rootPositionEditor.transform);
            }

            buttonAddNewObject.transform.SetParent(rootPositionEditor.transform);
            buttonAddNewObject.transform.SetAsFirstSibling();

            yield return null;
        }

        /// <summary>
        /// Builds a new array on each call, in list order.
        /// </summary>
        public Vector3[] GetPositions()
        {
            Vector3[] positions = new Vector3[positionEditors.Count];
            for(int i = 0; i < positions.Length; i++)
            {
                positions[i] = positionEditors[i].GetPosition();
            }

            return positions;
        }

        public void Reset(bool shouldUpdate)
        {
            foreach(PositionEditor item in positionEditors)
            {
                Destroy(item.gameObject);
            }

            // The list is cleared right away, although Destroy removes the row objects later. This
            // leaves GetPositions empty for the optional callback.
            positionEditors.Clear();

            if (shouldUpdate)
            {
                OnPositionsUpdated.Invoke(GetPositions());
            }
        }
    }
}
