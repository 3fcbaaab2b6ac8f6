using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace App
{
    /// <summary>
    /// A tile that shows one photo: id is the photo's file path and state its pan/zoom frame, or
    /// null while the photo is fitted to the tile.
    /// </summary>
    internal class TileBase
    {
        public string id;
        public ImageFrame state;

        public TileBase()
        {
        }

        public TileBase(string id)
        {
            this.id = id;
        }

        public virtual Dictionary<object, object> SaveState(Dictionary<object, object> jsonDic)
        {
            jsonDic.Add(AppConstants.PagePathKey, id);
            if (state != null)
            {
                Dictionary<object, object> frame = new Dictionary<object, object>();
                frame.Add(AppConstants.PanZoomCenterXKey, state.CenterX);
                frame.Add(AppConstants.PanZoomCenterYKey, state.CenterY);
                frame.Add(AppConstants.PanZoomLevelKey, state.Scale);
                jsonDic.Add(AppConstants.PanZoomKey, frame);
            }
            return jsonDic;
        }

        public virtual void RestoreState(Dictionary<object, object> jsonDic)
        {
            // Missing keys keep their current values. The frame is a nested object, so it arrives
            // as a JObject.
            if (jsonDic.ContainsKey(AppConstants.PagePathKey))
            {
                id = (string)jsonDic[AppConstants.PagePathKey];
            }
            if (jsonDic.ContainsKey(AppConstants.PanZoomKey))
            {
                JObject frame = (JObject)jsonDic[AppConstants.PanZoomKey];
                state = new ImageFrame((double)frame[AppConstants.PanZoomCenterXKey], (double)frame[AppConstants.PanZoomCenterYKey], (double)frame[AppConstants.PanZoomLevelKey]);
            }
        }
    }
}
