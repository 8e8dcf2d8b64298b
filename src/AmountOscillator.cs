/*
 * Holds one shared value, currentBounds, which starts at 0 and moves by updateAmount either on
 * demand (pushUp, pullDown) or as a bouncing sweep (updateNow). Each change goes by SendMessage to
 * updateCoefficient on both eye objects, such as MergeVREye's, and is shown on theSign.
 */
using UnityEngine;
using UnityEngine.UI;

public class AmountOscillator : MonoBehaviour 
{
	public float bounds1;
	public float bounds2 = 1f;
	private float updateAmount = 0.01f;
	private float currentBounds;
	
	public GameObject eye1;
	public GameObject eye2;
	public Text theSign;
	
	// Use this for initialization
	void Start () 
	{
		
	
	}
	
	public void pushUp()
	{
		// pushUp adds updateAmount as it stands, so after updateNow has flipped its sign this
		// lowers the value.
		currentBounds += updateAmount;
		
		eye1.SendMessage("updateCoefficient", currentBounds, SendMessageOptions.DontRequireReceiver);
		eye2.SendMessage("updateCoefficient", currentBounds, SendMessageOptions.DontRequireReceiver);
		
		theSign.text = "" + currentBounds;
	}
	
	public void pullDown()
	{
		currentBounds -= updateAmount;
		
		eye1.SendMessage("updateCoefficient", currentBounds, SendMessageOptions.DontRequireReceiver);
		eye2.SendMessage("updateCoefficient", currentBounds, SendMessageOptions.DontRequireReceiver);
		
		theSign.text ="" + currentBounds;
	}
	
	void updateNow()
	{
		currentBounds += updateAmount;
		
		// The flip happens only after a bound is crossed, so the overshooting value is still sent:
		// with bounds2 at 1 and a value of 0.995, 1.005 goes out and the next step is -0.01.
		if(currentBounds > bounds2)
		{
			updateAmount = -updateAmount;
		}
		
		else if(currentBounds < bounds1)
		{
			updateAmount = -updateAmount;
		}
		
		theSign.text = "" + currentBounds;
		
		eye1.SendMessage("updateCoefficient", currentBounds, SendMessageOptions.DontRequireReceiver);
		eye2.SendMessage("updateCoefficient", currentBounds, SendMessageOptions.DontRequireReceiver);
	}
	
	// Update is called once per frame
	void Update () 
	{
		
		print ("curre is " + currentBounds);
		
	}
}
