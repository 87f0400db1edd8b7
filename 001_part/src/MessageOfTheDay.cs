/*
 * Scrolls a message-of-the-day label across the screen. Enabling loads the text from a live
 * variable and places the label at the base marker. Each frame the label moves by _speed, and once
 * its x plus its scaled width falls left of the base marker, it jumps to the right marker and
 * scrolls again.
 */
using UnityEngine;

public class MessageOfTheDay : MonoBehaviour 
{

    [SerializeField]
    UILabel _messageOfTheDay;


	[SerializeField]
	Transform _dummyBasePos;

	[SerializeField]
	Transform _dummyRightPosition;

	float _currentPosition;

    [SerializeField]
    bool _enabled = true;
	[SerializeField]
	float _speed = -0.005f; 
	


	void SetLabelPosition(float xPos)
	{
		_messageOfTheDay.transform.position = new Vector2(xPos,_messageOfTheDay.transform.position.y);			
	}



	void ResetPosition()
	{
	    _currentPosition = _dummyBasePos.position.x;
		SetLabelPosition(_currentPosition);
	}

    void UpdatePosition(float deltaTime)
    {
		// Speed is in world units per second, and the default -0.005 moves the label left.
		_currentPosition += (_speed * deltaTime);
        SetLabelPosition(_currentPosition);
    }

	bool MessageEnded()
	{
		return _messageOfTheDay.transform.position.x + _messageOfTheDay.localSize.x* _messageOfTheDay.transform.lossyScale.x < _dummyBasePos.transform.position.x;
	}

	void RightPosition()
	{
	    _currentPosition = _dummyRightPosition.position.x;
		SetLabelPosition(_currentPosition);
	}


	void OnEnable()
	{ 
        // _enabled must not change while the object is active, because OnDisable only unsubscribes
        // when it is set.
        if (_enabled)
        {
            Valbezo.LiveVariablesSystem.Instance.OnLiveVariablesUpdated += UpdateLabelContent;
            UpdateLabelContent();
            ResetPosition();
        }
        else
        {
            _messageOfTheDay.enabled = false;
        }
	}

	void OnDisable()
	{
        if (_enabled)
        {
            Valbezo.LiveVariablesSystem.Instance.OnLiveVariablesUpdated -= UpdateLabelContent;
        }
	}

    void Update()
    {
        if (_enabled)
        {
            UpdatePosition(Time.deltaTime);
            if (MessageEnded())
            {
                RightPosition();
            }
        }
    }


	void UpdateLabelContent()
	{
        // An empty or missing message hides the label, but Update keeps moving it.
        string text = Valbezo.LiveVariablesSystem.Current.GetVariable<string>("Game.MessageOfTheDay");
        if (!string.IsNullOrEmpty(text))
        {
            _messageOfTheDay.enabled = true;
            _messageOfTheDay.text = text;
        }
        else
        {
            _messageOfTheDay.enabled = false;
        }
	}
}
