/*
 * Shows this icon only while its assigned video ad channel is active in AdContext.Default, and
 * redraws on every change event for that channel. Set drops the old channel's subscription before
 * taking a new one, so at most one handler stays registered; Clear and OnDestroy both release it.
 * Because the handler is not tied to the object being active, a change event can reactivate a
 * hidden icon.
 */
using JalvoLio.Ads;
using UnityEngine;


public class AdNotificationIcon : MonoBehaviour
{
    private VideoAds _channel;

    public void Set(VideoAds channel)
    {
        ClearChannel();

        _channel = channel;
        if (_channel != null)
        {
            AdContext.Default.Subscribe(_channel, HandleAdChanged);
        }

        UpdateVisibility();
    }

    public void Clear()
    {
        Set(null);
    }
    
    void OnDestroy()
    {
        ClearChannel();
    }

    void HandleAdChanged(VideoAds channel, bool isActive)
    {
        UpdateVisibility();
    }

    void UpdateVisibility()
    {
        gameObject.SetActive(_channel != null && AdContext.Default.IsActive(_channel));
    }

    void ClearChannel()
    {
        if (_channel != null)
        {
            AdContext.Default.Unsubscribe(_channel, HandleAdChanged);
        }
    }
}
