/*
 * Draws a UI fill bar whose length follows a number, either as a plain 0–1 fraction or piecewise
 * across the thresholds in Ranges, where each threshold is pinned to the on-screen position of the
 * matching marker in Points instead of being spaced evenly. The Value setter does all drawing by
 * moving the Fill's offsetMax, and marks markers complete as thresholds are crossed. SetValue
 * animates toward a target with iTween, one tween per segment: FillPart chains itself through
 * oncomplete, every tween frame calls UpdateValue, and the last tween hands off to OnFillComplete.
 * A shared FillPartValues record carries that animation state between the calls.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Linq;

namespace Engine.Base.UI
{
    [RequireComponent(typeof(RectTransform))]

    public class ProgressBar : MonoBehaviour
    {
        /// <summary>
        /// Text to represent a current value
        /// </summary>
        public UnityEngine.UI.Text AmountText;
        /// <summary>
        /// Image to represent fill value
        /// </summary>
        public UnityEngine.UI.Image Fill;
        /// <summary>
        /// Array of values indicating points on a bar. Used for constant size progress point lines
        /// </summary>
        public float[] Ranges;
        /// <summary>
        /// Objects drawn on progress bar. Usually they show next point Ranges[i+1].
        /// </summary>
        public ProgressBarPoint[] Points;
        /// <summary>
        /// When true the text shows the value truncated toward zero by an int cast, so 9.9 displays
        /// as 9.
        /// </summary>
        public bool AmountTextRounded = true;
        /// <summary>
        /// Current value. Used for Amount text and progress bar line
        /// </summary>
        float _value;
        /// <summary>
        /// Checks if progress bar is vertical or horizontal
        /// </summary>
        bool _vertical;
        /// <summary>
        /// Reference to a Canvas that is a parent for progress Bar
        /// </summary>
        Canvas _canvas;
	    /// <summary>
	    /// Currently completed point
	    /// </summary>
	    int _pointsComplete;
	    /// <summary>
	    /// Updating delay in seconds for a progress bar.
	    /// </summary>
	    public float UpdateDelay;
	    /// <summary>
	    /// Function called when bar stops filling
	    /// </summary>
	    [Space(20f)]
	    [Header("Function called when bar stops filling")]
	    public Utils.IntEvent barFilledCallback;
	    /// <summary>
	    /// Function called when bar point is reached
	    /// </summary>
	    [Space(20f)]
	    [Header("Function called when bar point is reached")]
	    public Utils.IntEvent pointReachedCallback;
	    /// <summary>
	    /// Null until the first SetValue; holds the state of the animated fill in progress.
	    /// </summary>
	    private FillPartValues _values;

        public float Value
        { 
            get
            {
                return _value;
            }
            set
            {
                // Negative values are ignored entirely, leaving the text and fill unchanged.
                if( value < 0 )
                    return;
                _value = value;
                if( AmountText != null )
                    AmountText.text = AmountTextRounded ? ((int)_value).ToString() : _value.ToString();
                RectTransform mainRT = GetComponent<RectTransform>();
                RectTransform progressRT = Fill.GetComponent<RectTransform>();
                // Without Ranges the value is a fraction: it is clamped to 1, and the fill's far
                // edge is offset by the remaining share of the bar's length.
                if ((Ranges == null) || (Ranges.Length < 1))
                {
                    _value = _value>1f?1f:_value;
                    progressRT.offsetMax = new Vector2(_vertical ? 0 : mainRT.rect.width * (1 - _value), _vertical ? mainRT.rect.height * ( 1 - _value ) : 0);
                }
                float start = .0f;
                // Finds the first segment whose end is at or above the value; segment i runs from
                // Ranges[i-1] (or 0) to Ranges[i] and is drawn between marker i-1 (or the bar
                // start) and marker i (or the bar end). Example: Ranges {10,20}, value 15 skips
                // segment 0, then rPos=(15-10)/(20-10)=0.5, halfway between marker 0 and marker 1.
                for (int i = 0; Ranges != null && i < Ranges.Length; i++)
                {
                    float _rangeEnd = Ranges[i];
                    if( _value > _rangeEnd )
                    {
                        // A value above the last range is clamped to it so the fill never passes
                        // the final segment.
                        if( i+1 == Ranges.Length )
                            _value = _rangeEnd;
                        else
                        {
                            start = _rangeEnd;
                            continue;
                        }
                    }
                    float rPos = ((_value - start)/(_rangeEnd - start));
		
                    float startPos = 0;
                    if (i != 0)
                        if (Points.Length >= i)
                            startPos = _CalculatePointOffset(Points[i-1].transform);
                    float endPos = (_vertical ? mainRT.rect.height : mainRT.rect.width);
                    if (Points.Length > i)
                        endPos = _CalculatePointOffset(Points[i].transform);
                    var offsetPos = startPos + rPos*(endPos - startPos);
                    progressRT.offsetMax = new Vector2(_vertical? 0 : -(mainRT.rect.width - offsetPos),_vertical ? -(mainRT.rect.height - offsetPos) : 0);
                    break;
                }
                //Checking if more points are reached
                try
                {
                    // At most one marker is completed per set, and the counter stops at the last
                    // index; errors such as null or short arrays are swallowed here.
                    if (_value >= Ranges[_pointsComplete])
                    {
                        if (Points[_pointsComplete].CompleteState == false)
                        {
                            Points[_pointsComplete].ShowComplete();
                            if (_pointsComplete < Ranges.Length - 1)
                            {
                                _pointsComplete++;
                                if (pointReachedCallback!= null)
					                pointReachedCallback.Invoke(_pointsComplete);
                            }
                        }
                    }
                }
                catch{}
            }
        }
	    /// <summary>
	    /// Measures the marker's distance from the bar's pivot along the bar's axis in screen
	    /// pixels, then divides by the canvas scale factor to get canvas units; any exception
	    /// yields 0.
	    /// </summary>
	    private float _CalculatePointOffset( Transform point )
        {
            if( _canvas == null )
                _canvas = GetComponentInParent<Canvas>();
            try
            {
                var mainRect = RectTransformUtility.WorldToScreenPoint( _canvas.worldCamera , transform.position );
                var pointRect = RectTransformUtility.WorldToScreenPoint( _canvas.worldCamera , point.position );
                return ( _vertical ? pointRect.y - mainRect.y : pointRect.x - mainRect.x )/_canvas.scaleFactor;
            }
            catch{ return 0; }
        }

		/// <summary>
		/// Zeroes the value without redrawing, then fixes orientation and pushes the ranges to the
		/// markers.
		/// </summary>
		void Start()
		{
		 	_value = 0;
		    OnRectTransformDimensionsChange();
		}

        /// <summary>
        /// Each marker except the one for the last range is given its threshold value.
        /// </summary>
        public void SetRanges(float[] ranges)
        {
            Ranges = ranges;
	        if (ranges == null)
		        return;
            for (int i = 0; i < Ranges.Length-1; i++)
            {
                if((Points.Length > i) && (Points[i] != null) )
                    Points[i].SetValue(Ranges[i]);
            }
        }

        /// <summary>
        /// Named target of iTween's onupdate message, so each tween frame redraws through the Value
        /// setter.
        /// </summary>
        public void UpdateValue(float value)
        {
            Value = value;
        }

        public void OnFillComplete()
        {
             // Puts back the last range if FillPart raised it to let the value overshoot.
             if (this._values != null && this._values.temporary)
                this.Ranges[this.Ranges.Length - 1] = this._values.lastRange;
             if (barFilledCallback!= null)
		        barFilledCallback.Invoke(_pointsComplete);
        }
     
	    /// <summary>
	    /// Even when instant is true the animated fill still runs afterwards. Example: Ranges
	    /// {10,20,30}, Value 5, target 25 gives startPoint 0 and endPoint 2, so FillPart tweens
	    /// 5→10, 10→20, then 20→25.
	    /// </summary>
	    public void SetValue(float value, bool instant = false)
	    {
		    if (instant) UpdateValue(value); //mainly used while loading game.

        	this._values = new FillPartValues();
		    this._values.currentPoint = this._values.endPoint = 0;

		    for (int i = 0; i < Ranges.Length; i++)
		    {
			    if (Value >= Ranges[i])
				    this._values.startPoint = i == 3 ? 3 : i + 1;

			    if (value >= Ranges[i])
				    this._values.endPoint = i == 3 ? 3 : i + 1;
		    }

		    this._values.currentPoint = this._values.startPoint;
		    this._values.startValue = Value;
		    // Total distance in canvas units the fill will travel, used to share UpdateDelay among
		    // the steps.
		    this._values.addedLength = CalculatePointLocation(value) - CalculatePointLocation(Value);
		    this._values.relativeOffset = CalculatePointLocation(Value);
		    this._values.valueToSet = value;
		
		    FillPart();
	    }
	
	    /// <summary>
	    /// Converts a value to a position along the bar, using the same marker-to-threshold pairing
	    /// as the Value setter. Example: Ranges {10,20}, point 15 lands halfway between marker 0
	    /// and marker 1; a point at or above the last range returns that range's start position.
	    /// </summary>
	    public float CalculatePointLocation(float point)
	    {
		    float index = -1f;
		    float nextIndex = 0f;
		    for (int i = 0; i < this.Ranges.Length; i++)
		    {
			    if (point >= this.Ranges[i])
			    {
				    index = i;
				    nextIndex = i + 1;
			    }
		    }

		    Rect rect = GetComponent<RectTransform>().rect;
		    float startPos = index == -1 ? 0 : (index >= this.Points.Length ? (_vertical ? rect.height : rect.width) : _CalculatePointOffset(this.Points[(int) index].transform));
		    float endPos = nextIndex < this.Points.Length ? _CalculatePointOffset(this.Points[(int) nextIndex].transform) : (_vertical ? rect.height : rect.width);
		    float startRange = index == -1 ? 0 : this.Ranges[(int) index];
		    float endRange = this.Ranges[(int) (nextIndex >= this.Ranges.Length ? this.Ranges.Length - 1 : nextIndex)];

            // On horizontal bars a negative marker offset is moved onto the 0–width scale by
            // adding the width.
            if(!_vertical)
            {
                startPos = startPos < 0 ? rect.width + startPos : startPos;
                endPos = endPos < 0 ? rect.width + endPos : endPos;
            }

		    // A zero-length segment returns its start, avoiding a division by zero.
		    return (startPos == endPos || startRange == endRange) ? startPos : ((point - startRange) / (endRange - startRange)) * (endPos- startPos) + startPos;
	    }


	    public void FillPart()
	    {
		    iTween tweens = GetComponent<iTween>();
		    // Removing any running tween keeps two fills from driving the value at once.
		    if (tweens != null) Destroy(tweens);

		    if (this._values.startPoint != this._values.currentPoint)
			    this._values.startValue = this._values.endValue;

		    // Each step ends at the next threshold or the target, whichever is lower; only the
		    // last segment may reach a target past the final range.
		    this._values.endValue = (this._values.currentPoint == this.Ranges.Length - 1 && this._values.valueToSet > this.Ranges[this.Ranges.Length - 1])
			    ? this._values.valueToSet : Mathf.Min(this._values.valueToSet, this.Ranges[Mathf.Min(this._values.currentPoint, this.Ranges.Length - 1)]);

		    float endValuePosition = CalculatePointLocation(this._values.endValue);

		    this._values.currentPoint++;
		
		    // Step time is UpdateDelay scaled by this step's share of the total distance, e.g. 50
		    // of 200 units takes a quarter of UpdateDelay.
		    float updateDelay = this._values.addedLength == 0 ? UpdateDelay : UpdateDelay * (endValuePosition - this._values.relativeOffset) / this._values.addedLength;

		    // On the final step an overshooting end value temporarily becomes the last range, so
		    // the setter does not clamp it while tweening.
		    if (this._values.endValue > this.Ranges.Last() && this._values.currentPoint > this._values.endPoint)
		    {
			    this._values.lastRange = this.Ranges[this.Ranges.Length - 1];
			    this.Ranges[this.Ranges.Length - 1] = this._values.endValue;
			    this._values.temporary = true;
		    }

		    this._values.relativeOffset = endValuePosition;

		    // The tween ignores time scale, so it still runs when the game's time scale is zero.
		    iTween.ValueTo(this.gameObject, iTween.Hash("from", this._values.startValue, "to", this._values.endValue, "time", updateDelay, "easetype", this._values.currentPoint > this._values.endPoint ? iTween.EaseType.linear : iTween.EaseType.linear, "onupdate", "UpdateValue", "oncomplete", this._values.currentPoint > this._values.endPoint ? "OnFillComplete" : "FillPart", "ignoretimescale", true));
	    }

	    public void ForceSet(float val)
	    {
		    try
		    {
			    // Stopping tweens first keeps a running fill from overwriting the forced value.
			    iTween.Stop(this.gameObject);
		    }
		    catch
		    {
		    }

		    // Zeroing UpdateDelay also makes later animated fills finish immediately.
		    this.UpdateDelay = 0;
		    // Each setter call can mark at most one more marker complete, so repeating it lets up
		    // to three markers catch up.
		    this.UpdateValue(val);
		    this.UpdateValue(val);
		    this.UpdateValue(val);
	    }
    
        
        public void OnRectTransformDimensionsChange()
	    {
		    RectTransform self = transform as RectTransform;
		    // The bar is treated as vertical whenever it is taller than wide.
		    this._vertical = self.rect.height > self.rect.width;
		
		    SetRanges(this.Ranges);
	    }

        /// <summary>
        /// Clears every marker's completed look before redrawing at zero and restarting the
        /// completion count.
        /// </summary>
        public void Reset()
        {
            foreach (var v in Points)
            {
                v.ShowComplete(false);
            }
            Value = 0;
            _pointsComplete = 0;
        }

        /// <summary>
        /// Per-fill state shared by SetValue, FillPart and OnFillComplete; point fields are segment
        /// indexes and positions are in canvas units.
        /// </summary>
        private class FillPartValues
        {
            public int startPoint;

            public int endPoint;

            public int currentPoint;

            public float startValue;

            public float endValue;

            public float valueToSet;

            public float addedLength;

            /// <summary>
            /// Position where the previous step ended, used to measure each step's length.
            /// </summary>
            public float relativeOffset;

            public bool temporary;

            /// <summary>
            /// Holds the original last range while temporary is set.
            /// </summary>
            public float lastRange;
        }

    }
}
