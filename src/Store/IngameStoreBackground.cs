/*
 * Fades a white Image in and out. Show sets the direction and enables the component, and Update
 * moves counter between 0 and 1 at speed per second, drawing alpha times counter as opacity. The
 * component disables itself at either end and hides the Image once it has fully faded out.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Store
{
	public class IngameStoreBackground : MonoBehaviour
	{
		bool	show	= false;

		float	counter	= 0;
		public	float	speed		= 2;
		public	float	alpha		= 0.2f;

		void Start()
		{
			GetComponent<Image>().enabled	= false;
		}

		void Update()
		{
			if(show)
			{
				// With speed 2 a full fade takes half a second.
				counter	= Mathf.Clamp01(counter + (speed * Time.deltaTime));
				GetComponent<Image>().color	= new Color(1, 1, 1, counter * alpha);
				if(counter >= 1.0f)
				{
					enabled	= false;
				}
			}
			else
			{
				if(counter > 0 || GetComponent<Image>().enabled)
				{
					counter	= Mathf.Clamp01(counter - (speed * Time.deltaTime));
					GetComponent<Image>().color	= new Color(1, 1, 1, counter * alpha);
					if(counter <= 0.0f)
					{
						GetComponent<Image>().enabled	= false;
						enabled	= false;
					}
				}
			}
		}

		public void Show(bool _show)
		{
			if(_show && counter < 1.0f)
			{
				GetComponent<Image>().enabled	= true;
				enabled	= true;
				show	= true;
			}
			else if(!_show && (counter > 0.0f || show))
			{
				enabled	= true;
				show	= false;
			}
		}
	}
}
