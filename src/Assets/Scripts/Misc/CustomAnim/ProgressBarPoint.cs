/*
 * A marker on a progress bar that shows a number and switches a completed look on or off. The
 * completed look is the completion image and, optionally, the text colour. Both display methods
 * are virtual so subclasses can change how they draw.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Engine.Base.UI
{
    public class ProgressBarPoint : MonoBehaviour
    {
	    public Text valueText;

	    public Image completedImage;

	    [Space(10f)]
        public bool colorTextOnComplete;
        public Color baseColor;
        public Color completedColor;

        protected bool _isCompleted = false;

        virtual public void SetValue( float value )
        {
            if( valueText != null )
                valueText.text = value.ToString();
        }

        public bool CompleteState
        {
            get
            {
                return _isCompleted;
            }
            private set
            {
                _isCompleted = value;
            }
        }

        /// <summary>
        /// A true noReset marks the point complete; false resets it to the base look. Unlike
        /// SetValue, this does not null-check: completedImage must be assigned, and valueText too
        /// when colorTextOnComplete is set.
        /// </summary>
        virtual public void ShowComplete( bool noReset = true )
        {
            _isCompleted = noReset;
            completedImage.enabled = noReset;
            if( colorTextOnComplete )
                valueText.color = noReset ? completedColor : baseColor;
        }
    }
}
