/*
 * Places a tooltip rectangle beside a target rectangle when the two may be drawn by different
 * panel cameras. SetPosition stores both rects, restores the tooltip's starting local position and
 * calls ConvertToTooltipSpace. ConvertToTooltipSpace projects the target to the screen and moves
 * the tooltip onto it. SetHorizontal then shifts the tooltip to whichever side keeps it on screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITooltip : MonoBehaviour
{
	RectTransform _targetRect;
	RectTransform _tooltipRect;
	Vector2 _screenPos;
	Camera _targetCam = null;

	bool init = false;
	bool _moveY = true;
	Vector2 initialPosition;
	
    /// <summary>
    /// targetCamera may be null. ConvertToTooltipSpace then uses the ParticleCamera of the UIPanel
    /// that contains the target.
    /// </summary>
    public void SetPosition(RectTransform targetRect, RectTransform tooltipRect, Camera targetCamera = null, bool verticalAxis = true)
	{
        _targetCam = targetCamera;
		_targetRect = targetRect;
		_tooltipRect = tooltipRect;
        _moveY = verticalAxis;
		if(!init)
		{
			initialPosition = _tooltipRect.localPosition;
		}
		else
		{
			_tooltipRect.localPosition = initialPosition;
		}
		ConvertToTooltipSpace();
	}
	
	void ConvertToTooltipSpace()
	{
        if (_targetCam == null)
        {
            _targetCam = _targetRect.gameObject.GetComponentInParent<UIPanel>().ParticleCamera;
        }
		// The tooltip's own panel camera is used for the screen-to-local conversion, which may
		// differ from the target's camera.
		Camera _camera = _tooltipRect.gameObject.GetComponentInParent<UIPanel>().ParticleCamera;
		
		Vector2 anchoredPosition;		
        Vector2 targetOffset = new Vector2(_targetRect.rect.width * _targetRect.pivot.x + _targetRect.rect.xMin, _targetRect.rect.height * _targetRect.pivot.y + _targetRect.rect.yMin);
	
		_screenPos = RectTransformUtility.WorldToScreenPoint(_targetCam, _targetRect.position);
        _screenPos += targetOffset;
		
		// Converts the target's screen point into the tooltip's local space. Adding that to
		// anchoredPosition moves the tooltip's pivot over the target.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(_tooltipRect, _screenPos, _camera, out anchoredPosition);
		Vector2 originOffset = new Vector2(_tooltipRect.rect.width * _tooltipRect.pivot.x + _tooltipRect.rect.xMin, _tooltipRect.rect.height * _tooltipRect.pivot.y + _tooltipRect.rect.yMin);
	    _tooltipRect.anchoredPosition += anchoredPosition - originOffset;
	
		SetHorizontal();
	}
	
	void SetHorizontal()
	{
		float xPos = _tooltipRect.localPosition.x;
		float xTargetPos = 0;
		float xTooltipPos = 0;
		
		
		float yPos = _tooltipRect.localPosition.y;
		float yTargetPos = 0;
		float yTooltipPos = 0;
	
		// Near the left screen edge, meaning less than half a tooltip width of room, the tooltip
		// moves right by the target's right extent plus its own left extent plus a 10-unit gap.
		// For example, a target 80 wide and a tooltip 200 wide, both with pivot 0.5, move by 40 +
		// 100 + 10 = 150.
		if (_screenPos.x < _tooltipRect.rect.width / 2)
		{
			 xTargetPos = _targetRect.rect.width * (1 - _targetRect.pivot.x);
			 xTooltipPos = _tooltipRect.rect.width * _tooltipRect.pivot.x;
			 xPos = _tooltipRect.localPosition.x + xTargetPos + xTooltipPos + 10;	
		}
		else if (Screen.width < _screenPos.x + xTargetPos + _tooltipRect.rect.width / 2)
		{
			xTargetPos = _targetRect.rect.width * _targetRect.pivot.x;
			xTooltipPos = _tooltipRect.rect.width * (1 - _tooltipRect.pivot.x);
			xPos = _tooltipRect.localPosition.x - xTargetPos - xTooltipPos - 10;
		}
		else
		{
			// Otherwise the tooltip is offset by the target rect's horizontal centre.
			xPos = _tooltipRect.localPosition.x + ( _targetRect.rect.xMax + _targetRect.rect.xMin ) / 2;
		}
	
        // With verticalAxis false, or when neither vertical edge case applies, the tooltip sits at
        // the target's top edge (yMax).
        if (_moveY)
        {
            if (_screenPos.y < _tooltipRect.rect.height / 2)
            {
                yTargetPos = _targetRect.rect.height * (1 - _targetRect.pivot.y);
                yTooltipPos = _tooltipRect.rect.height * _tooltipRect.pivot.y;
                yPos = _tooltipRect.localPosition.y + yTargetPos + yTooltipPos + 10;
            }
            else if (Screen.height < _screenPos.y + yTargetPos + _tooltipRect.rect.height / 2)
            {
                yTargetPos = _targetRect.rect.height * _targetRect.pivot.y;
                yTooltipPos = _tooltipRect.rect.height * (1 - _tooltipRect.pivot.y);
                yPos = _tooltipRect.localPosition.y - yTargetPos - yTooltipPos - 10;
            }
			else
			{
				yPos = _tooltipRect.localPosition.y + _targetRect.rect.yMax;
			}
        }
        else
        {
			yPos = _tooltipRect.localPosition.y + _targetRect.rect.yMax;
        }

        _tooltipRect.localPosition = new Vector2(xPos, yPos);
	}
}
