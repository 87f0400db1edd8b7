/*
 * Counts a label's number from a start value to an end value over a given time, each frame showing
 * the rounded value through an optional IIntegerFormatter. StartCounting resets the run and sets
 * the rate. Update advances the value by frame time and tints the label green once it passes the
 * threshold. On reaching the target it shows the exact target, stops and raises EndTextCounting.
 */
using System;
using UnityEngine;

public class TextCounter : MonoBehaviour {

    [SerializeField] private UILabel _counterLabel;

    public UILabel CounterLabel {
        get {
            return _counterLabel;
        }
        set {
            _counterLabel = value;
        }
    }

    public delegate void EndTextCountingEvent();

    public event EndTextCountingEvent EndTextCounting;

    private bool _roll;
    private float _current;
    private int _to;
    private int _from;
    private float _speed;
    private int _threshold;
    private IIntegerFormatter _formatter;
    /// <summary>
    /// Holds the label color from before the first green tint of a run, and is null while no tint
    /// has been applied. The next StartCounting restores it and clears it.
    /// </summary>
    private Color? _preThresholdColor;

    /// <summary>
    /// Recomputes speed over the whole range rather than the part that is left. For example, 0 to
    /// 100 with time 4 gives 25 per second wherever the count stands. A zero time is ignored and
    /// the old speed kept.
    /// </summary>
    public void ChangeTime(float time) {
        if (time != 0) {
            _speed = (_to - _from) / time;
        }
    }

    public void StartCounting(int iFrom, int iTo, float time) {
        // A threshold of Int32.MaxValue means the green tint never applies in practice.
        StartCounting(iFrom, iTo, time, Int32.MaxValue, null);
    }

    public void StartCounting(int iFrom, int iTo, float time, IIntegerFormatter formatter) {
        StartCounting(iFrom, iTo, time, Int32.MaxValue, formatter);
    }

    public void StartCounting(int iFrom, int iTo, float time, int threshold) {
        StartCounting(iFrom, iTo, time, threshold, null);
    }

    /// <summary>
    /// Speed is (iTo - iFrom) / time per second; for example 0 to 100 over 2 seconds counts 50 per
    /// second. Zero time gives an infinite speed, so counting ends on the first frame.
    /// </summary>
    public void StartCounting(int iFrom, int iTo, float time, int threshold, IIntegerFormatter formatter) {
        _formatter = formatter;
        _to = iTo;
        _from = iFrom;
        _current = iFrom;
        _roll = true;
        _counterLabel.text = (_formatter == null) ? iFrom.ToString() : _formatter.Format(iFrom);
        _threshold = threshold;
        if (_preThresholdColor.HasValue) {
            _counterLabel.color = _preThresholdColor.Value;
            _preThresholdColor = null;
        }
        _speed = (time != 0) ? (iTo - iFrom) / time : float.PositiveInfinity;
    }

    void Update() {
        if (_roll) {
            // The value is rounded for display only; _current keeps the fractional progress. For
            // example, speed 50 and a 0.02-second frame add exactly 1.
            _current += Time.deltaTime * _speed;
            _counterLabel.text = (_formatter == null) ? Mathf.RoundToInt(_current).ToString() : _formatter.Format(Mathf.RoundToInt(_current));
            if (_current > _threshold) {
                if (!_preThresholdColor.HasValue) {
                    _preThresholdColor = _counterLabel.color;
                }
                _counterLabel.color = Color.green;
            }
            // The end test only checks upward: the shown value snaps to _to once it is reached.
            // With iTo below iFrom, the test already holds on the first Update.
            if (_current >= _to) {
                _counterLabel.text = (_formatter == null) ? _to.ToString() : _formatter.Format(_to);
                _roll = false;
                if (EndTextCounting != null) {
                    EndTextCounting();
                }
            }
        }
    }

    public interface IIntegerFormatter {
        string Format(int iValue);
    }

    public class TimeFormatter:IIntegerFormatter {

        public String Format(int iValue) {
            // Shows minutes and zero-padded seconds, so 125 gives 2:05.
            var strSeconds = (iValue % 60) < 10 ? "0" + (iValue % 60) : "" + (iValue % 60);
            return (iValue / 60) + ":" + strSeconds;
        }
    }

    public class PercentageFormatter : IIntegerFormatter {

        public String Format(int iValue) {
            // Values outside 0 to 100 are clamped, so 130 shows as 100 %.
            return (Mathf.Clamp(iValue, 0, 100)) + " %";
        }
    }

    public class PrefixSuffixFormatter : IIntegerFormatter {
        private string _prefix = String.Empty;
        private string _suffix = String.Empty;

        public PrefixSuffixFormatter(string prefix, string suffix) {
            _prefix = prefix;
            _suffix = suffix;
        }

        public string Prefix {
            get { return _prefix; }
            set { _prefix = value; }
        }

        public string Suffix {
            get { return _suffix; }
            set { _suffix = value; }
        }

        public String Format(int iValue) {
            return _prefix + iValue + _suffix;
        }
    }
}
