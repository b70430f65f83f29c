/*
 * Binds an image-source property to a data item. The constructor registers an Image item seeded
 * with the Source of the property's GraphicsBitmapSource. When that item changes, a non-empty
 * value marks the data as waiting and asks the device's bitmap cache for the resource. The
 * callback stores the result as pending, clears the waiting flag and queues the item.
 * ProcessPending later hands the pending source and resources to the GraphicsBitmapSource.
 */
namespace GraphicsEngine;

using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;

public class GraphicsDataBitmap
{
    private class PendingItem
    {
        public string Source;
        public GraphicsBitmapResource[] Resources;
    }
    private GraphicsProperty m_Property;
    private string m_SourceName;
    private GraphicsDataItemImpl m_Item;
    private PendingItem m_ResourcesPending;
    private GraphicsDataImpl _m_Data;
    public virtual GraphicsDataImpl m_Data
    {
        get
        {
            return _m_Data;
        }
        // The setter runs under a lock on this instance and moves the ItemChanged subscription
        // from the old data to the new one, so only the current data drives this binding.
        [MethodImpl(MethodImplOptions.Synchronized)]
        set
        {
            GraphicsDataImpl.ItemChangedEventHandler handler = m_Data_ItemChanged;
            GraphicsDataImpl data = _m_Data;
            if (data != null)
            {
                data.ItemChanged -= handler;
            }
            _m_Data = value;
            data = _m_Data;
            if (data != null)
            {
                data.ItemChanged += handler;
            }
        }
    }
    public GraphicsDataBitmap(GraphicsDataImpl d, GraphicsProperty prop, string name, IGraphicsObject obj)
    {
        m_Data = d;
        m_Property = prop;
        m_SourceName = name;
        m_Data.Add(m_SourceName, GraphicsDataType.Image, null, obj, GetSourceValue());
        // Looks the item up by the data's Name, a dot, and the source name used in the Add call
        // above.
        m_Item = (GraphicsDataItemImpl)m_Data.GetItem(m_Data.Name + "." + m_SourceName);
    }
    private string GetSourceValue()
    {
        var gbs = GetSource();
        return gbs?.Source;        
    }
    private GraphicsBitmapSource GetSource()
    {
        object value = RuntimeHelpers.GetObjectValue(m_Property.StaticValue);
        if (value != null && value is GraphicsBitmapSource)
        {
            return (GraphicsBitmapSource)value;
        }
        return null;
    }
    public void Update()
    {
        if (m_Item != null)
        {
            m_Item.SetInitialValue(GetSourceValue());
        }
    }
    public void ProcessPending(IGraphicsDataItem[] ii)
    {
        PendingItem pi = m_ResourcesPending;
        if (pi == null) { return; }

        // Cleared before the scan, so a pending result is used at most once, even when m_Item is
        // not in ii.
        m_ResourcesPending = null;
        for (int i = 0; i < ii.Length; i = checked(i + 1))
        {
            IGraphicsDataItem item = ii[i];
            if (m_Item != item) { continue; }

            GraphicsBitmapSource gbs = GetSource();
            if (gbs != null)
            {
                // Null resources with a non-empty source re-seed the item from the property
                // instead of applying anything.
                if ((pi.Resources == null) & !string.IsNullOrEmpty(pi.Source))
                {
                    Update();
                    return;
                }

                gbs.SetSource(pi.Source, pi.Resources);
            }
            return;
        }
    }
    private void BitmapCallback(string source, GraphicsBitmapResource[] r)
    {
        // Case-sensitive match, so a result for a source the item no longer holds is dropped.
        if (m_Item != null && Operators.CompareString(m_Item.Value, source, false) == 0)
        {
            m_ResourcesPending = new PendingItem()
            {                
                Resources = r,
                Source = source
            };

            m_Data.SetWaiting(false);
            m_Data.AddPendingItem(m_Item);
        }
    }
    private void m_Data_ItemChanged(object sender, GraphicsDataEventArgs e)
    {
        if (e.Item == m_Item)
        {
            string value = m_Item.Value;
            if (!string.IsNullOrEmpty(value))
            {
                m_Data.SetWaiting(true);
                m_Data.Object.OwnerComposition.Device.BitmapCache.RequestResource(value, new GraphicsBitmapCache.BitmapCallback(BitmapCallback));
                return;
            }
            // An empty value skips the cache. It queues a pending item with null resources, which
            // ProcessPending passes straight to SetSource.
            BitmapCallback(value, null);
        }
    }
}
