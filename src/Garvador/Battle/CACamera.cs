/*
 * Eases the battle camera toward target values each time Process runs: position, roll, the
 * parent's parallax tilt, zoom and blur. A shake that fades out is added on top. The main and
 * front cameras render into one screen-sized texture that is published to shaders as texScene.
 * SetDefValues, SetParalaxAngles, BeginAttack and BeginShake only set targets or shake state, and
 * Process does all the motion, so its owner must call it every frame. Start reads the shake
 * settings from Configs and records the default pose that SetDefValues returns to.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Garvador.Battle
{
	public class CACamera : MonoBehaviour
	{
		public   Camera						uCamera;
		public   Camera						uCameraFront;
		public   Camera						uCameraFinal;
		public   SpriteRenderer				blackSprite;
		public	 Transform					trManaFxPos;

		Transform							uTransform;
		Transform							uTransformParent;
		UnityStandardAssets.ImageEffects.BlurOptimized	blurEffect;
		Vector3								defPos;
		Vector3								defAngle;
		float								defOrtoSize;

		/// <summary>
		/// The current values follow; the values they ease toward are the need* fields below.
		/// </summary>
		Vector3								pos;
		Vector3								angles;
		Vector3								anglesParent = new Vector3();
		float								zoom;

		Vector3								needPos;
		Vector3								needAngles;
		Vector3								needParentAngle = new Vector3(0, 0, 0);
		float								needZoom;
		float								needBlur = 0;
		float								currentBlur = 0;
		/// <summary>
		/// This stays 0 until SetDefValues or BeginAttack sets it. At 0 the blend factor is 0, so
		/// neither Process nor BlurProcess moves anything.
		/// </summary>
		float speedCamera;
		public RenderTexture textureSceneToDisp;
		Vector3 vDefParalaxAngles = new Vector3();
		bool								shakeActive;
		float								shakeCurrentTime;
		float								shakeTime;
		float								shakePeriod;
		float								shakeAmplitude;
		float								strikeAmplitude;
		bool								shakeDirRight;
		Vector3 							shakePos = Vector3.zero;
		// Use this for initialization
		void Start () 
		{
			Configs cfg = Configs.Instance();

			shakeTime						= cfg.cameraConfig.shakeTime;
			shakePeriod						= cfg.cameraConfig.shakePeriod;
			shakeAmplitude					= cfg.cameraConfig.shakeAmplitude;
			strikeAmplitude					= cfg.cameraConfig.strikeAmplitude;

			uTransform						= transform;
			uTransformParent				= uTransform.parent;
			defPos							= uTransform.localPosition;
			defAngle						= uTransform.localEulerAngles;
			defOrtoSize						= uCamera.orthographicSize;

			blurEffect						= GetComponent<UnityStandardAssets.ImageEffects.BlurOptimized>();
			pos								= uTransform.localPosition;
			angles							= uTransform.eulerAngles;
			zoom							= uCamera.orthographicSize;

			needPos							= pos;
			needAngles						= angles;
			needZoom						= zoom;

			// The texture has a 24-bit depth buffer and matches the screen size. Process recreates
			// it when the screen size changes.
			textureSceneToDisp 				= new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Default);

			uCamera.targetTexture			= textureSceneToDisp;
			uCameraFront.targetTexture		= textureSceneToDisp;
			Shader.SetGlobalTexture("texScene", textureSceneToDisp);
		}

		public void SetDefValues()
		{
			needParentAngle = Vector3.zero;
			needAngles				= defAngle;
			needPos						= defPos;
			needZoom					= defOrtoSize;
			speedCamera				= 2;
			needBlur				= 0.0f;
		}
		public void SetParalaxAngles(float _x, float _y, float _z)
		{
			vDefParalaxAngles.Set(_x, _y, _z);
			needParentAngle = vDefParalaxAngles;
		}
		public void BeginAttack(Unit _caster, List<Unit> _listUnits, bool _attackFromLeft, float additionalZoom)
		{
			needBlur					= 1.0f;
			speedCamera				= 6.0f;
			float offX 				= 0.0f;
			Vector3 newPos  = new Vector3(offX, -2.0f, defPos.z);

			// Zoom grows by 1.8 for each target after the first. One target uses selfZoom, and
			// three targets use zoom + 3.6. additionalZoom is then added in either case.
			float add = (_listUnits.Count - 1) * 1.8f;
			if (add <= 0.0f)
			{
				needZoom				= _caster.GetConfigSystem().selfZoom;
			}
			else
			{
				needZoom				= _caster.GetConfigSystem().zoom + add;
			}
			needZoom+=additionalZoom;
			needPos 				= newPos;
			

			float improveCollVal = 5 - _listUnits.Count;
			if (improveCollVal < 0) 
			{
				improveCollVal = 0.0f;
			}

			// The sign of the tilt follows the attack side: x is 2 from the left and -2 from the
			// right, and y is -4 either way.
			if (_attackFromLeft == true)
			{
				needParentAngle = new Vector3(2.0f, -4.0f, 0.0f);
			}
			else
			{
				needParentAngle = new Vector3(-2.0f, -4.0f, 0.0f);
			}
		}
		public void BeginShake(bool _right)
		{
			shakeCurrentTime		= 0.0f;
			shakeActive				= true;
			shakeDirRight			= _right;
		}

		public void Process () 
		{
			// After a resize, the old texture is released and both cameras and the global shader
			// texture are pointed at the new one.
			if((textureSceneToDisp.width != Screen.width) || (textureSceneToDisp.height != Screen.height)){
				textureSceneToDisp.Release();
				textureSceneToDisp 				= new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Default);

				uCamera.targetTexture			= textureSceneToDisp;
				uCameraFront.targetTexture		= textureSceneToDisp;
				Shader.SetGlobalTexture("texScene", textureSceneToDisp);
			}
			// k is the share of the remaining gap covered this frame. At speed 6 and 1/60 s, k is
			// 0.1. Unity's Lerp clamps k at 1, so a long frame simply snaps to the target.
			float k					= speedCamera * Time.smoothDeltaTime;
			pos						= Vector3.Lerp(pos, needPos, k);
			// Only the z roll of the camera eases; x and y keep their values from Start. Only the
			// x and y of the parent tilt ease.
			angles.z				= Mathf.Lerp(angles.z, needAngles.z, k);
			anglesParent.x			= Mathf.Lerp(anglesParent.x, needParentAngle.x, k);
			anglesParent.y			= Mathf.Lerp(anglesParent.y, needParentAngle.y, k);
			zoom					= Mathf.Lerp(zoom, needZoom, k);
			if (shakeActive == true)
			{
				shakeCurrentTime			= shakeCurrentTime + Time.smoothDeltaTime;
				if (shakeCurrentTime >= shakeTime)
				{
					// Clamping the time to shakeTime makes kF and kS about 0 on the last step.
					// shakePos is never reset, so this is what leaves it near zero.
					shakeCurrentTime	= shakeTime;
					shakeActive			= false;
				}
				// kF falls from 1 to 0 and fades the vertical sine wobble. kS is a half-sine hump
				// that peaks at 1 halfway through, so the strike offset is largest in the middle.
				// At shakeTime/2, x is -strikeAmplitude, flipped for a shake to the right.
				float kF 		= ((shakeTime - shakeCurrentTime) / shakeTime);
				shakePos.y		= 0.5f * Mathf.Sin(shakeCurrentTime * shakePeriod) * shakeAmplitude * kF;
				float kS		= Mathf.Sin(shakeCurrentTime * Mathf.PI / shakeTime);
				shakePos.y      = shakePos.y + ((-strikeAmplitude) * kS);
				shakePos.x		= ((-strikeAmplitude) * kS);
				if (shakeDirRight == true)
				{
					shakePos.x = -shakePos.x;
				}
			}

			BlurProcess();

			uCamera.orthographicSize		= (zoom);
			uCameraFront.orthographicSize	= (zoom);
			uCameraFinal.orthographicSize	= (zoom);

			uTransform.localPosition		= pos + shakePos;
			uTransform.localEulerAngles		= angles;
			uTransformParent.localEulerAngles = anglesParent;

			// The mana effect anchor is placed at the horizontal centre of the final camera's
			// view, 10.5% up from the bottom.
			Vector3 worldManaFxPos = uCameraFinal.ViewportToWorldPoint(new UnityEngine.Vector3(0.5f, 0.105f, 0.0f));
			trManaFxPos.position = worldManaFxPos;
		}

		/// <summary>
		/// currentBlur moves toward needBlur by k per frame, not by lerp, and stops exactly on the
		/// target. When the two are equal, the method returns before touching the effect.
		/// </summary>
		void BlurProcess()
		{
			float k					= speedCamera * Time.smoothDeltaTime;
			if (needBlur > currentBlur)
			{
				currentBlur			= currentBlur + k;
				if (currentBlur >= needBlur)
				{
					currentBlur		= needBlur;
				}
			}
			else if (needBlur < currentBlur)
			{
				currentBlur			= currentBlur - k;
				if (currentBlur <= needBlur)
				{
					currentBlur		= needBlur;
				}
			}
			else
			{
				return;
			}

			float blur				= currentBlur;
			if (blur > 1.0f) blur	= 1.0f;
			if (blur < 0.0f) blur	= 0.0f;
			// Squaring eases the blur in: a currentBlur of 0.5 gives 0.25, which is still above
			// the 0.1 threshold.
			blur					= blur * blur;
			blurEffect.enabled					= (blur > 0.1f);
			blurEffect.blurSize					= blur * 3.0f;

			// Above 0.1, the blur size is twice the blur and the overlay sprite shows with alpha
			// equal to the blur, capped at 0.75. For example, a full blur of 1 gives size 2 and
			// alpha 0.75.
			if (blur > 0.1f)
			{
				blurEffect.enabled					= true;
				blurEffect.blurSize					= blur * 2.0f;
				blackSprite.gameObject.SetActive(true);
				float alpha						= blur;
				if (alpha > 0.75f)					alpha = 0.75f;
				blackSprite.color				= new Color(1.0f, 1.0f, 1.0f, alpha);
			}
			else
			{
				blurEffect.enabled					= false;
				blackSprite.gameObject.SetActive(false);
			}
		}
	}
}
