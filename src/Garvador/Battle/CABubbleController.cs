/*
 * Runs a speech bubble through a small state machine. It waits in WaitIn until OnShowComplete
 * switches it to typing. It then moves textToShow into the mesh text one character per frame, and
 * when the text is finished it counts down showTime and plays "out". OnHideComplete destroys the
 * object. Init sets the parent, the scale and the text to type.
 */
using UnityEngine;

namespace Garvador.Battle
{
	public class CABubbleController : MonoBehaviour
	{
		/// <summary>
		/// WaitIn is the first value and so the default, which means a new bubble does nothing
		/// until OnShowComplete is called.
		/// </summary>
		enum EAnimStatus
		{
			WaitIn,
			GoShow,
			Showed,
			GoHide,
		}

		public	bool					debugMode;

		[Space(10)]
		public	Transform				uRootTransform;
		public	Garvador.System.CATextMesh	meshText;
		[Space(10)]
		public float					showTime		= 1.0f;
		public float					showTextSpeed	= 2.0f;
		string							textShowed = string.Empty;
		string							textToShow = string.Empty;
		float							processNextChar = 1.0f;
		EAnimStatus						animStatus;
		Animator						uAnimator;

		void Start () 
		{
			uAnimator = gameObject.GetComponent<Animator>();
			if (debugMode == true)
			{
				Init("Hello World\nBla bla bla plz more test text.", null);
			}
		}
		public void OnShowComplete()
		{
			animStatus = EAnimStatus.GoShow;
		}
		public void OnHideComplete()
		{
			GameObject.Destroy(gameObject);
		}

		public void Init(string _text, Transform _parent)
		{
			uRootTransform.SetParent(_parent);
			uRootTransform.localPosition = Vector3.zero;

			float scale			= 1;
			uRootTransform.localScale	= new Vector3(scale, scale, scale);
			textToShow = _text;
			meshText.Text = string.Empty;
		}

		/// <summary>
		/// Each call appends exactly one character, whatever _dt is, so typing speed follows the
		/// frame rate. processNextChar changes here but does not control the step.
		/// </summary>
		void ProcessShowText(float _dt)
		{
			processNextChar -= _dt*showTextSpeed;
			string toAdd = textToShow.Substring(0, 1);
			textShowed   = textShowed + toAdd;
			meshText.Text = textShowed;
			// For "Hi", the first frame shows "H" and leaves "i". The second frame shows "Hi" and
			// switches to Showed.
			if (textToShow.Length <= 1)
			{
				animStatus = EAnimStatus.Showed;
			}
			else
			{
				textToShow   = textToShow.Substring(1);
			}
			processNextChar += 1.0f;
		}
		void ProcessShowed(float _dt)
		{
			showTime -= _dt;
			// The state stays Showed, so once the time runs out, Play("out") is called again every
			// frame until OnHideComplete destroys the object.
			if (showTime <= 0.0f)
			{
				uAnimator.Play("out");
			}
		}

		void Update () 
		{
			switch (animStatus)
			{
				case EAnimStatus.WaitIn:
				break;
				case EAnimStatus.GoShow:
					ProcessShowText(Time.smoothDeltaTime);
				break;
				case EAnimStatus.Showed:
					ProcessShowed(Time.smoothDeltaTime);
				break;
			}
		}
	}
}
