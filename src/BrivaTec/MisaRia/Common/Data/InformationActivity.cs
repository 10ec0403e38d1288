using BrivaTec.Framework.Core;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Data
{
    /// <summary>
    /// Represents an <see cref="IActivity"/> which opens a text and displays an optional image or <see cref="Resource"/>.
    /// </summary>
    public class InformationActivity : IActivity
    {
        public ActivityType Type { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Content of the text which will be displayed.
        /// </summary>
        public string Text;

        /// <summary>
        /// Name (with extension) of an image. Name of the image file located in the <see cref="Scenario"/>'s folder, which will be displayed in addition to <see cref="Text"/>'s content.
        /// </summary>
        public string Image;

        /// <summary>
        /// Title (without extension) of a <see cref="ResourceFile"/> which will be displayed in addition to <see cref="Text"/>'s content.
        /// </summary>
        public string Resource;
        /// <summary>
        /// Same RGB as DisplayColor.Blue in Scenario.GetColor and OpenResourceTask, so information
        /// activities and resource tasks share one colour.
        /// </summary>
        public Color GetColor()
        {
            return new Color(0.22f, 0.56f, 0.73f);
        }
    }

}
