/*
 * A map marker with two looks, new and in progress. Setting state swaps the button colour and icon
 * sprite, and a click reopens the sector map zoomed onto the marker's map position over zoomTime.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MapCallToActionPrefab : MonoBehaviour
{
    public enum State
    {
        New,
        InProgress
    }

    [Serializable]
    public class ActionSprites
    {
        public Sprite newAction;
        public Sprite inProgress;
    }

    public SectorMapBillboard billboard;
    public Image actionIcon;
    public Button actionButton;
    public Color newActionColor;
    public Color inProgressColor;
    public ActionSprites actionSprites;
    public float zoomTime;

    State _state;
    public State state
    {
        get
        {
            return _state; 
        }

        set
        {
            // Assigning the current value again returns early, so the colour and sprite are only
            // rewritten on an actual change.
            if (value == _state) return;

            _state = value;
            switch (_state)
            {
                case State.New:
                    actionButton.image.color = newActionColor;
                    actionIcon.sprite = actionSprites.newAction;
                    break;

                case State.InProgress:
                    actionButton.image.color = inProgressColor;
                    actionIcon.sprite = actionSprites.inProgress;
                    break;
            }
            
        }
    }

    void Start()
    {
        actionButton.onClick.AddListener(OnAction);
    }

    /// <summary>
    /// Positions the billboard first, then sets the state through the property so the matching
    /// visuals are applied.
    /// </summary>
    public  void Init(Vector2 position, State state, Camera cam, MapCameraInputController cameraInputController)
    {
        billboard.UpdatePosition(position, cam, cameraInputController);
        this.state = state;
    }

    void OnAction()
    {
        // Zoom settings come from this marker: its billboard's map position and zoomTime, with no
        // delay.
        SectorMapPanel.Open()
            .ToPoint(billboard.mapPos)
            .Time(zoomTime)
            .Delay(0)
            .Show();
    }

}
