/*
 * Drives the on-screen body of one battle unit: it builds the Spine skeleton object with its
 * shadow, info, buff, move-direction and floating-text children, and then turns battle calls into
 * animations, moves, scale, sort layers and shader values. Callers start actions such as
 * AnimAttack, AnimDamage, MoveTo or DieAnimationGoShow, which only set state, and Process(dt) then
 * advances that state each frame and writes the position to the transform. Spine callbacks close
 * the loop: hit, pull, time and fx events are sent back to the unit and to TorroRen, and a
 * finished animation either repeats the attack or returns the unit to idle. Shader values all go
 * through one MaterialPropertyBlock, which is rebuilt onto the mesh renderer after each change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Garvador.System;
using Spine;
using Spine.Unity;
namespace Garvador.Battle
{
	public class UnitDrawer
	{
		/// <summary>
		/// When true, every Spine event this drawer receives is written to the Unity log.
		/// </summary>
		public static bool constLogAnimationEvents = false;
		public enum EAnim
		{
			DontSet,
			Idle,
			Damage,
			Attack,
			PrepOut,
			PullMe
		}
		/// <summary>
		/// Logical animation state used as a re-entry guard: each Anim* method returns early when
		/// the state already matches, so repeated calls do not restart the animation.
		/// </summary>
		private EAnim eAnimState;
		EAnim animState
		{
            get { return eAnimState; }
			set
			{
				eAnimState = value;
			}
		}
		private Unit unit;
		public bool released = false;
		public GameObject uGameObject;
        public Transform uTransform;
        public SkeletonAnimation skeletonAnimation;
		public CAUnitInfo unitInfo;
		public CAUnitBuffsInfo buffsInfo;
		public CAUnitMoveDir moveInfo;
		public List<CAUnitFxController> listLinkedFx = new List<CAUnitFxController>();
		/// <summary>
		/// fScale is a multiplier on top of unitScale; the transform scale is always their product
		/// while a ScaleTo runs.
		/// </summary>
		private float fScale = 1f;
		private float fScaleTarget = 1f;
		private float scaleSpeed = 5f;
		private float unitScale = 1.3f;
		private bool scaleTo = false;
        private bool bShake = false;
        private float fShakeProcess;
		private bool moveDirAfterHit = false;
		public float fActionPos;
		
		public Vector3 pos = new Vector3();
		public bool moveToPoint;
		private float moveSpeed;
		/// <summary>
		/// Distance in world units for a "pullforward" pull; "pullback" uses a fixed 6 instead.
		/// </summary>
		private float fPullDist = 12f;
		public Vector3 moveTargetPos = new Vector3();
		/// <summary>
		/// Pending sort-layer change stored by SetRenderSortLayerDelay and applied by Process once
		/// fLayerAfterDelaty counts down to zero.
		/// </summary>
		string sLayerAfterDelay = "";
		EMoveTarget moveTarget;
		bool layerAfterDelay;
		int iLayerAfterDelay;
		float fLayerAfterDelaty;
		enum EColorPocessStatus
		{
			Hided,
			GoIn,
			GoOut
		}
		enum EDieAnimation
		{
			Showed,
			ProcessIn,
			Hided
		}
		public enum EMoveTarget
		{
			DontSet,
			BackPlane,
			ForwardPlane
		}
		/// <summary>
		/// Damage flash state: colorProcess rises from 0 to 1 (GoIn), falls back to 0 (GoOut), then
		/// stops (Hided); SetColorToMesh blends colorTarget over colorIdle by colorProcess.
		/// </summary>
		EColorPocessStatus colorProcessStatus;
		float colorProcess;
		Color colorIdle = new Color(1f, 1f, 1f, 0f);
		Color colorTarget = new Color(1f, 1f, 1f, 0f);
		float colorChangeSpeed = 1f;
		float colorAlphaTarget;
		float colorAlphaFrom;
		MaterialPropertyBlock blockMaterial;
		MeshRenderer meshRenderer;
		int idOverideColor;
		int idDieProcess;
		int idBlood;
		string animIdle = "Idle";
		string animDamage = "Damage";
		GameObject goPrepFx;
		EDieAnimation dieAnimation = EDieAnimation.Hided;
		float dieAnimationProcess = 0f;
		CAUnitQueueText uQueueText;
		private float animSpeed = 1f;
		private float idleAnimSpeed = 1f;
		private bool bAnimSpeedProcess = false;
		public bool prepareAttack = false;
		private bool lastHit = true;
		/// <summary>
		/// Name last passed to SetAnimation; PlayAnim skips a request with the same name, and the
		/// complete handler ignores entries whose name differs and clears this value when they
		/// match.
		/// </summary>
		private string currentAnim = "";
		private Texture texSummon;
		private Texture texGradient;
		private float animSlowReturnSpeed;
		float timeToForwardPace = 0.2f;
		public UnitDrawer(Unit _unit)
		{
			unit = _unit;
			UnitCSystem c = _unit.GetConfigSystem();
			unitScale = c.scale;
			// The unit starts at its back position, scaled uniformly by the configured scale.
			uGameObject = Garvador.System.Res.Instance().InstPref("units/" + c.mesh);
			pos = GetBackPos();
			uTransform = uGameObject.transform;
			uTransform.localPosition = pos;
			uTransform.localScale = new Vector3(unitScale, unitScale, unitScale);
			{
				var goShadow = Garvador.System.Res.Instance().InstPref("fx/unit_shadow");
				goShadow.transform.SetParent(uTransform, false);
                goShadow.transform.localPosition = Vector3.zero;
                goShadow.transform.localScale = Vector3.one;
			}
			{
				var unitHp = Garvador.System.Res.Instance().InstPref("system/unitInfo");
				unitInfo = unitHp.GetComponent<CAUnitInfo>();
				unitInfo.SetUnit(_unit);
				unitInfo.UpdateInfo();
				unitHp.transform.SetParent(uTransform);
				unitHp.transform.localPosition = Vector3.zero;
			}
			{
				var buffInfo = Garvador.System.Res.Instance().InstPref("system/buffInfo");
				buffsInfo = buffInfo.GetComponent<CAUnitBuffsInfo>();
				buffInfo.transform.SetParent(uTransform);
				buffInfo.transform.localPosition = Vector3.zero;
				buffsInfo.Init(unit);
			}
			{
				var moveDir = Garvador.System.Res.Instance().InstPref("system/moveDir");
				moveInfo = moveDir.GetComponent<CAUnitMoveDir>();
				moveDir.transform.SetParent(uTransform);
				moveDir.transform.localPosition = Vector3.zero;

				moveInfo.Init(unit);
			}
			{
				var textQueue = new GameObject("Text Queue");
				uQueueText = textQueue.AddComponent<CAUnitQueueText>();
				textQueue.transform.SetParent(uTransform);
				textQueue.transform.localScale = Vector3.one;
				textQueue.transform.localPosition = Vector3.zero;
			}
			skeletonAnimation = uGameObject.GetComponent<SkeletonAnimation>();
			// The flip is the XOR of flipMesh and IsEnemy, e.g. an enemy with flipMesh false is
			// flipped and a player unit with flipMesh true is flipped.
			if (c.flipMesh) {
                skeletonAnimation.Skeleton.flipX = !_unit.IsEnemy();
			} else {
                skeletonAnimation.Skeleton.flipX = _unit.IsEnemy();
			}
            // Both handlers are attached before the first AnimIdle, so callbacks for the idle
            // animation already reach this drawer.
            skeletonAnimation.AnimationState.Event += SpineHandleEvent;
            skeletonAnimation.AnimationState.Complete += SpineOnAnimationComplete;
			SetRenderSortLayer(TorroRen.layerUnitDefualt,TorroRen.ilayerDefualt);
			AnimIdle();
            Shader shader = Shader.Find("Garvador/Unit");
			if (shader == null)
			{
				Debug.Log("Shader for craft dont loaded");
			}
			else
			{
                var sr = uGameObject.GetComponent<SkeletonRenderer>();
				// The materials belong to the skeleton data asset, so replacing the shader affects
				// every unit built from the same asset.
				for (int i = 0; i < sr.skeletonDataAsset.atlasAssets.Length; i++)
				{
                    var smm = sr.skeletonDataAsset.atlasAssets[i].materials;
					for (int j = 0; j < smm.Length; j++)
					{
						smm[j].shader = shader;
					}
				}
			}
			// Every Spine event whose name begins with "fx_" (any case) has its prefab
			// "fx_units/<rest of name>" preloaded, so SpineHandleEvent can create it without
			// loading at runtime.
			foreach (EventData _e in skeletonAnimation.skeleton.data.Events)
			{
				if (String.Compare("fx_", _e.name.Substring(0, 3), true) == 0)
				{
					string _fxName = _e.name.Substring(3);
                    Res.Instance().PreLoadPref("fx_units/" + _fxName);
				}
			}
			blockMaterial = new MaterialPropertyBlock();
            meshRenderer = uGameObject.GetComponent<MeshRenderer>();
			idOverideColor = Shader.PropertyToID("_OverideColor");
			idDieProcess = Shader.PropertyToID("_DieProcess");
			idBlood = Shader.PropertyToID("_Blood");
			// The property block must exist before SetColorToMesh, which pushes the idle color and
			// these zeroed die and blood values to the renderer.
			blockMaterial.SetFloat(idDieProcess, 0f);
			blockMaterial.SetFloat(idBlood, 0);
			SetColorToMesh();
		}
		/// <summary>
		/// Puts the unit shader back on the atlas materials and reapplies blood from the hp/max-hp
		/// ratio; AnimAttack calls it before every attack.
		/// </summary>
		public void ResetShader(){
			Shader shader = Shader.Find("Garvador/Unit");
			if (shader == null) {
				Debug.Log ("Shader for craft dont loaded");
			} else {
                var sr = uGameObject.GetComponent<SkeletonRenderer>();
				for (int i = 0; i < sr.skeletonDataAsset.atlasAssets.Length; i++) {
                    var smm = sr.skeletonDataAsset.atlasAssets[i].materials;
					for (int j = 0; j < smm.Length; j++) {
						smm [j].shader = shader;
					}
				}
			}
			UpdateBlood (((float)unit.currentStat.hp / (float)unit.currentStat.iMaxHp));
		}
		/// <summary>
		/// Runs only once. The queue text is unparented first so it is not destroyed with the unit
		/// object, and it is told to release itself once empty.
		/// </summary>
		public void Release()
		{
			if (released)
			{
				return;
			}
			released = true;
			uQueueText.transform.SetParent(null);
			uQueueText.ReleaseOnEmpty();
			if (null != uGameObject)
			{
                GameObject.Destroy(uGameObject);
				uGameObject = null;
				blockMaterial = null;
			}
		}
		public void SetRenderOrder(int _i)
		{
			skeletonAnimation.gameObject.GetComponent<Renderer>().sortingOrder = _i;
		}
		private Renderer[] GetArrayRenderers()
		{
			List<Renderer> _list = new List<Renderer>();
			uGameObject.GetComponentsInChildren<Renderer>(true, _list);
			Renderer _selfRender = uGameObject.GetComponent<Renderer>();
			if (null != _selfRender)
			{
				_list.Add(_selfRender);
			}
			return _list.ToArray();
		}
		/// <summary>
		/// Place position shifted right by 3.5 per extra node: nodeSize 1 adds 0, nodeSize 2 adds
		/// 3.5.
		/// </summary>
		private Vector3 GetBackPos()
		{
			var _plPos = unit.GetPlace().transform.position;
            _plPos.x += (unit.GetConfigBalance().nodeSize - 1) * 3.5f;
			return _plPos;
		}
		public void AnimPrepOut()
		{
			if (animState == EAnim.PrepOut)
			{
				return;
			}
			animState = EAnim.PrepOut;
			PlayAnim(unit.prepareAnim + "Out", false);
			ReleasePrepFx();
		}
		/// <summary>
		/// Stops the prep effect's particle systems and adds a timed destroyer instead of
		/// destroying the object, so emitted particles finish; clearing the field makes a second
		/// call do nothing.
		/// </summary>
		private void ReleasePrepFx()
		{
			if (null != goPrepFx)
			{
				goPrepFx.AddComponent<CADestroyAfterTime>();
				var ps = goPrepFx.GetComponent<ParticleSystem>();
				if (null != ps)
				{
					ps.Stop();
				}
				var ps0 = goPrepFx.GetComponentsInChildren<ParticleSystem>();
				foreach (ParticleSystem p in ps0)
				{
					p.Stop();
				}
				goPrepFx = null;
			}
		}
		/// <summary>
		/// The new speed is applied at once only while idling; otherwise the next AnimIdle applies
		/// it.
		/// </summary>
		public float IdleAnimSpeed
		{
			set
			{
				idleAnimSpeed = value;
				if (animState == EAnim.Idle)
				{
					AnimSpeedSet(idleAnimSpeed);
				}
			}
		}
		public void AnimIdle()
		{
			if (released)
			{
				return;
			}
			if (animState == EAnim.Idle)
			{
				return;
			}
			animState = EAnim.Idle;
			if (unit.prepareMode)
			{
				PlayAnim(unit.prepareAnim + "Idle", true);
			}
			else
			{
				PlayAnim(animIdle, true);
				// The int overload of Random.Range excludes its upper bound, so the idle loop
				// starts at 0 or 1 second.
				TrackEntry record = skeletonAnimation.AnimationState.GetCurrent(0);
				record.TrackTime = UnityEngine.Random.Range(0, 2);
			}
			AnimSpeedSet(idleAnimSpeed);
		}
		/// <summary>
		/// Applies a self-buff at the start unless the ability buffs on hit, then plays one of
		/// three animations: the prepared attack, the prep "In" animation for prepareMode
		/// abilities, or the plain ability animation.
		/// </summary>
		public void AnimAttack()
		{
			if (animState == EAnim.Attack)
			{
				return;
			}
            ResetShader();
			TorroRen.me.OnAttackStart();

			animState = EAnim.Attack;
			if (!unit.activeAbility.configBalance.buffSelfOnHit && unit.activeAbility.configBalance.buffSelf != "")
			{
				unit.AddBuff(unit.activeAbility.configBalance.buffSelf, unit, true, true);
			}
			if (prepareAttack)
			{
				// The track is cleared so the prepared attack replaces the current prep animation
				// straight away.
				skeletonAnimation.AnimationState.ClearTrack(0);
				PlayAnim(unit.activeAbility.configSystem.prepareAttackAnimation, false);
			}
			else
			{
				if (unit.activeAbility.HaveMechanic("prepareMode"))
				{
					unit.OnPrepareStart();
					if ("" != unit.activeAbility.configSystem.prepGlobalFx)
					{
						goPrepFx = Garvador.System.Res.Instance().InstPref(unit.activeAbility.configSystem.prepGlobalFx);
						goPrepFx.transform.position = new Vector3(-17.76f, -1.89f, 0);
					}
					if (!unit.IsReleased())
					{
						PlayAnim(unit.prepareAnim + "In", false);
                        if (GameData.Instance().data.gameDifficulty == SaveData.GameDifficulty.Tutorial)
                        {
                            TorroRen.me.Invoke("ShowMsgStand", 2f);
                        }
					}
				}
				else
				{
					PlayAnim(unit.activeAbility.configSystem.animation, false);
				}
			}
			if (prepareAttack)
			{
                unit.sounds.PlayPrepAttack(unit.activeAbility.id);
			}
			else
			{
                unit.sounds.PlayAbility(unit.activeAbility.id);
			}
			// Marks the first hit of this animation; the unit uses it in OnAnimHit.
			unit.firstHitInAnimation = true;
		}
		public void PullAnimMe()
		{
			if (animState == EAnim.PullMe)
			{
				return;
			}
			animState = EAnim.PullMe;
			// Pull strings other than the two cases change the state but start no animation or
			// move.
			switch (unit.pullAnimTarget)
			{
				case "pullforward":
				{
					skeletonAnimation.AnimationState.ClearTracks();
					PlayAnim("Pull", false);
					// pullforward moves against the damage side by fPullDist (12), and pullback
					// moves toward it by 6; both end with the ForwardPlane target.
					GoToDamagedPos(!TorroRen.me.IsDamageFromLeft(), fPullDist);
					break;
				}

				case "pullback":
				{
					skeletonAnimation.AnimationState.ClearTracks();
					PlayAnim("Pull", false);
					GoToDamagedPos(TorroRen.me.IsDamageFromLeft(), 6f);
					break;
				}
			}
		}
		/// <summary>
		/// Spine event names are compared without regard to case. A "hit" event that lands counts
		/// as a hit and shakes the unit. The time events forward their float value to every unit
		/// through TorroRen.
		/// </summary>
		private void SpineHandleEvent(Spine.TrackEntry trackEntry, Spine.Event e)
		{
			int _r = String.Compare("hit", e.data.Name, true);
            if (constLogAnimationEvents)
			{
				Debug.Log("AnimEvent "+ trackEntry+" "+e.Data.Name);
			}
			if (_r == 0)
			{
				lastHit = unit.OnAnimHit();
				if (lastHit)
				{
					Shake();
				}
			}
			else if (String.Compare("pull", e.data.Name, true) == 0)
			{
				TorroRen.me.PullAminTargets();
			}
			else if (String.Compare("timefast", e.data.Name, true) == 0 || String.Compare("timefast2", e.data.Name, true) == 0)
			{
				TorroRen.me.UnitsAnimSpeedSet(e.data.Float);
			}
			else if (String.Compare("timeslow", e.data.Name, true) == 0 || String.Compare("timeslow2", e.data.Name, true) == 0)
			{
				TorroRen.me.UnitsAnimSlowStart(e.data.Float);
			}
			else if (String.Compare("fx_", e.data.Name.Substring(0, 3), true) == 0)
			{
				string _fxName = e.data.Name.Substring(3);
				GameObject _fx = Garvador.System.Res.Instance().InstPref("fx_units/" + _fxName);
				// The prefab is created once only to read which bone it attaches to, then
				// destroyed and created again at that bone's world position.
				string _bone = _fx.GetComponent<CAUnitFxController>().bonesName;
				GameObject.Destroy(_fx);
				_fx = Garvador.System.Res.Instance().InstPref("fx_units/" + _fxName, GetBones(_bone), null);
				var _f = _fx.GetComponent<CAUnitFxController>();
				_f.Init(unit);
				// Unit-linked effects follow the transform; the others stay in world space and are
				// kept in listLinkedFx so SetRenderSortLayer can still change their layer.
				if (_f.unitLinked)
				{
					_fx.transform.SetParent(uTransform);
				}
				else
				{
					listLinkedFx.Add(_f);
				}
			}
		}
		public void PlayFX(string _fx)
		{
			var _fx0 = Garvador.System.Res.Instance().InstPref(_fx, uTransform.position, null);
			var _f = _fx0.GetComponent<CAUnitFxController>();
			_f.Init(unit);
		}
		public void ShowDistortionObjects()
		{
			var _dis = uTransform.GetComponentsInChildren<CADispObject>();
			foreach (CADispObject o in _dis)
			{
				o.Show();
			}
		}
		public void HideDistortionObject()
		{
			var _dis = uTransform.GetComponentsInChildren<CADispObject>();
			foreach (CADispObject o in _dis)
			{
				o.Hide();
			}
		}
		public void AnimSpeedSet(float _f)
		{
			TrackEntry _current = skeletonAnimation.AnimationState.GetCurrent(0);
			if (_current != null)
			{
				_current.timeScale = _f;
			}
		}
		/// <summary>
		/// Falls back to the unit's own position when the skeleton has no bone with that name.
		/// </summary>
		public Vector3 GetBones(string _name)
		{
            Bone b = skeletonAnimation.skeleton.FindBone(_name);
			if (b != null)
			{
				return b.GetWorldPosition(uTransform);
			}
			return uTransform.position;
		}
		/// <summary>
		/// Last call wins: a new delay overwrites any pending one, and an immediate
		/// SetRenderSortLayer cancels it.
		/// </summary>
		public void SetRenderSortLayerDelay(string _layer, float _delay, int _objLayer)
		{
			layerAfterDelay = true;
			fLayerAfterDelaty = _delay;
			sLayerAfterDelay = _layer;
			iLayerAfterDelay = _objLayer;
		}
		/// <summary>
		/// Changes the sorting layer on the root renderer only, but the object layer on the root,
		/// on children (except those already above layer 9), on the linked effects and on all the
		/// unit's buffs.
		/// </summary>
		public void SetRenderSortLayer(string _layer, int _objLayer)
		{
			layerAfterDelay = false;
			uGameObject.GetComponent<Renderer>().sortingLayerName = _layer;
			uGameObject.layer = _objLayer;
			var _allTransforms = uGameObject.GetComponentsInChildren<Transform>(true);
			foreach (Transform _childTransform in _allTransforms)
			{
                if (_childTransform.gameObject.layer > 9)continue;//если имиетя необычный слой не меняем его
				_childTransform.gameObject.layer = _objLayer;
			}
			foreach (CAUnitFxController unitFxController in listLinkedFx)
			{
				unitFxController.SetLayerByUnit(_objLayer);
			}
			foreach (UnitBuff u in unit.buffs)
			{
				u.SetLayerByUnit(_objLayer);
			}
		}
		/// <summary>
		/// Speed is distance over time, e.g. 1 to 1.5 in 0.25 s gives 2 per second. Process
		/// advances it with Time.smoothDeltaTime, not the _dt it is passed.
		/// </summary>
		public void ScaleTo(float _scale, float _time)
		{
			Debug.Log("ScaleTo");
			scaleTo = true;
			fScaleTarget = _scale;
			float _num = Mathf.Abs(fScaleTarget - fScale);
			scaleSpeed = _num / _time;
		}
		/// <summary>
		/// Clearing uGameObject before Release stops Release from destroying the object, so the
		/// added die controller takes it over; Escape works the same way.
		/// </summary>
		public void Die()
		{
            TorroRen.me.PlayEffectOnUnit(unit,"fx/Prefabs/Die", "b_Root");
            uGameObject.AddComponent<CAUnitDieController>();
            uGameObject = null;
			ReleasePrepFx();
			Release();
		}
		public void Escape()
		{
			TorroRen.me.PlayEffectOnUnit(unit, "fx/Prefabs/Escape_FX", "b_Root");
			uGameObject.AddComponent<CAUnitEscapeController>();
			uGameObject = null;
			Release();
		}
		/// <summary>
		/// Damage sounds play on every hit, but while already in the Damage state the animation,
		/// color flash, blood update and shake are skipped.
		/// </summary>
		public void AnimDamage(string _damageColor,float _hp, bool _stress = false)
		{
			if (released)
			{
				return;
			}
            unit.sounds.PlayDamage();
            if (!_stress)
            {
				SoundManager.PlaySet(null, TorroRen.me.battleSounds.fight_damage);
			} else {
				SoundManager.PlaySet(null, TorroRen.me.battleSounds.fight_stress);
			}
			if (animState == EAnim.Damage)
			{
				return;
			}
			animState = EAnim.Damage;
			if (unit.prepareMode)
			{
				PlayAnim("BuffDamage", false);
			}
			else
			{
				PlayAnim(animDamage, false);
			}


			// Only the exact string "while" selects the white flash; any other value, including
			// null, gives the red flash.
			if (_damageColor == "while")
			{
				AnimColorDamageWhile();
			}
			else
			{
				AnimColorDamage();
			}
			UpdateBlood(_hp);
			Shake();
		}
		/// <summary>
		/// The state is set after PlayAnim, so it replaces whatever the call chain left in
		/// animState.
		/// </summary>
		public void PlayAnim(string _animName, bool _loop, EAnim _animState)
		{
			PlayAnim(_animName, _loop);
			animState = _animState;
		}
		public void PlayAnim(string _animName, bool _loop)
		{
			// A request for the animation already playing is ignored, so it does not restart; a
			// loop has to be cleared through the complete handler before the same name can play
			// again.
			if (currentAnim == _animName)
			{
				return;
			}
			currentAnim = _animName;
			try
			{
				skeletonAnimation.AnimationState.SetAnimation(0, _animName, _loop);
			}
			catch (ArgumentException)
			{
				// Happens when the character is destroyed before its "die" Coroutine animation finishes.
			}
		}
		private void SpineOnAnimationComplete(Spine.TrackEntry trackEntry)
		{
			// Compares the entry's string form with currentAnim, so completions of animations that
			// have since been replaced are ignored.
			string currentName = trackEntry.ToString();
			if (currentName != currentAnim)
			{
				return;
			}
			currentAnim = "";
			// Pending repeat hits are dropped when no living target is left to hit.
			if (unit.needAnimHitNum > 0 && !TorroRen.me.IsHaveLifeHitTarget())
			{
				unit.needAnimHitNum = 0;
			}
			// A repeat resets the state to DontSet so the AnimAttack guard lets it through; since
			// currentAnim was just cleared, the same attack animation plays again. With
			// needAnimHitNum 2 the attack plays three times.
			if (unit.needAnimHitNum > 0)
			{
				unit.needAnimHitNum--;
				animState = EAnim.DontSet;
				AnimAttack();
				return;
			}
			// An attack ending reports end of attack to the unit and to TorroRen before idling;
			// for looping idle completions AnimIdle returns at once because the state is already
			// Idle.
			if (currentName != unit.prepareAnim + "Idle" && currentName != "Idle ")
			{
				if (animState == EAnim.Attack)
				{
					unit.OnEndAttack();
					TorroRen.me.OnAttackComnplite();
				}
				AnimIdle();
			}
		}
		/// <summary>
		/// Sets the die process to 1 at once; a following DieAnimationGoShow then counts it down to
		/// 0 at 1 per second, so the unit appears over one second.
		/// </summary>
		public void DieAnimationSetHiden()
		{
			dieAnimationProcess = 1f;
			dieAnimation = EDieAnimation.Hided;
			blockMaterial.SetFloat(idDieProcess, dieAnimationProcess);
			meshRenderer.SetPropertyBlock(blockMaterial);
		}
		public void UpdateBlood(float _hp)
		{
			// Blood is (1 - hp fraction) * 1.2 clamped to [0, 1]: hp 0.5 gives 0.6, and hp 0.1
			// gives 1.08, clamped to 1.
			float _damageLvl = (1 - _hp) * 1.2f;
			if (_damageLvl < 0)
			{
				_damageLvl = 0;
			}
			if (_damageLvl > 1)
			{
				_damageLvl = 1;
			}
			blockMaterial.SetFloat(idBlood, _damageLvl);
			meshRenderer.SetPropertyBlock(blockMaterial);
		}
		public void DieAnimationGoShow()
		{
			// The summon gradient is used while appearing, and ProcessDieAnimation swaps in the
			// normal gradient once the process reaches 0.
			if (null == texSummon)
			{
				texSummon = Garvador.System.Res.Instance().GetTexture("fx/tex_gradient_craft");
			}
			dieAnimation = EDieAnimation.ProcessIn;
			blockMaterial.SetFloat(idDieProcess, dieAnimationProcess);
			blockMaterial.SetTexture("_DieGradientTex", texSummon);
			meshRenderer.SetPropertyBlock(blockMaterial);
		}
		/// <summary>
		/// moveTarget stays ForwardPlane after the unit arrives, so a unit at its action position
		/// counts as busy until a move back is started.
		/// </summary>
		public bool AllAnimComplite()
		{
			if (moveTarget == EMoveTarget.ForwardPlane)
			{
				return false;
			}
			if (moveToPoint)
			{
				return false;
			}
			if (dieAnimation == EDieAnimation.ProcessIn)
			{
				return false;
			}
			return true;
		}
		void ProcessDieAnimation(float _dt)
		{
			bool isChanged = false;
			switch (dieAnimation)
			{
				case EDieAnimation.ProcessIn:
				{
					dieAnimationProcess -= _dt;
					if (dieAnimationProcess <= 0)
					{
						dieAnimationProcess = 0;
						dieAnimation = EDieAnimation.Showed;
						if (null == texGradient)
						{
							texGradient = Garvador.System.Res.Instance().GetTexture("fx/tex_gradient");
						}
						blockMaterial.SetTexture("_DieGradientTex", texGradient);
					}
					isChanged = true;
					break;
				}
			}
			if (isChanged)
			{
				blockMaterial.SetFloat(idDieProcess, dieAnimationProcess);
				meshRenderer.SetPropertyBlock(blockMaterial);
			}
		}
		/// <summary>
		/// Order per frame: die fade, animation speed, movement, scale, delayed layer, color flash,
		/// then pos is written to the transform. Setting the transform position elsewhere is
		/// overwritten here.
		/// </summary>
		public void Process(float _dt)
		{
			if (released)
			{
				return;
			}
			ProcessDieAnimation(_dt);
			ProcessAnimSpeed(_dt);
			// Movement stops during a global pause; the other timers keep running.
			if (moveToPoint && !TorroRen.me.IsGlobalPause())
			{
				float _runDist = _dt * moveSpeed;
				Vector3 _dir = moveTargetPos - pos;
				// Snaps to the target once the remaining distance fits in this frame's step, e.g.
				// at 30 units/s and dt 0.05 the step is 1.5.
				if (_dir.magnitude <= _runDist)
				{
					pos = moveTargetPos;
					moveToPoint = false;
					switch (moveTarget)
					{
						case EMoveTarget.BackPlane:
						{
							buffsInfo.Show();
							unit.OnBackPos();
							break;
						}

						case EMoveTarget.ForwardPlane:
						{
							unit.OnActionPos();
							break;
						}
					}
				}
				else
				{
					_dir.Normalize();
					_dir *= _runDist;
					pos += _dir;
				}
			}
			if (scaleTo)
			{
				var st = Time.smoothDeltaTime;
				float _ss = st * scaleSpeed;
				if (Mathf.Abs(fScale - fScaleTarget) <= _ss)
				{
					fScale = fScaleTarget;
					scaleTo = false;
				}
				else if (fScaleTarget > fScale)
				{
					fScale += _ss;
				}
				else
				{
					fScale -= _ss;
				}
                uTransform.localScale = new Vector3(fScale * unitScale, fScale * unitScale, fScale * unitScale);
            }
			if (layerAfterDelay)
			{
				fLayerAfterDelaty -= _dt;
				if (fLayerAfterDelaty <= 0)
				{
					layerAfterDelay = false;
					SetRenderSortLayer(sLayerAfterDelay, iLayerAfterDelay);
				}
			}
			// At speed 4 the flash rises over 0.25 s and falls back over another 0.25 s.
			switch (colorProcessStatus)
			{
				case EColorPocessStatus.Hided:
				{
					break;
				}

				case EColorPocessStatus.GoIn:
				{
					colorProcess += _dt * colorChangeSpeed;
					if (colorProcess >= 1)
					{
						colorProcess = 1;
						colorProcessStatus = EColorPocessStatus.GoOut;
					}
					colorTarget.a = Mathf.Lerp(colorAlphaFrom, colorAlphaTarget, colorProcess);
					SetColorToMesh();
					break;
				}

				case EColorPocessStatus.GoOut:
				{
					colorProcess -= _dt * colorChangeSpeed;
					if (colorProcess <= 0)
					{
						colorProcess = 0;
						colorProcessStatus = EColorPocessStatus.Hided;
					}
					colorTarget.a = Mathf.Lerp(colorAlphaFrom, colorAlphaTarget, colorProcess);
					SetColorToMesh();
					break;
				}
			}
			uTransform.position = pos;
			unitInfo.UpdateInfo();
		}
		public void PrintText(string _text, UnitInfoText.EType _type)
		{
			uQueueText.PrintText(_text, _type);
		}
		public void SetIdleColorNormal()
		{
			colorIdle = new Color(1f, 1f, 1f, 0f);
			SetColorToMesh();
		}
		public void SetIdleColorStun()
		{
			colorIdle = new Color32(109, 109, 100, 109);
			SetColorToMesh();
		}
		private void SetColorToMesh()
		{
			var c = new Color();
			// RGB blends the idle and flash colors by colorProcess, while alpha adds the lerped
			// flash alpha to the weighted idle alpha.
			float iN = (1 - colorProcess);
			c.r = colorTarget.r * colorProcess + colorIdle.r * iN;
			c.g = colorTarget.g * colorProcess + colorIdle.g * iN;
			c.b = colorTarget.b * colorProcess + colorIdle.b * iN;
			c.a = colorTarget.a + colorIdle.a * iN;

			blockMaterial.SetColor(idOverideColor, c);

			meshRenderer.SetPropertyBlock(blockMaterial);
		}
		void AnimColorDamageWhile()
		{
			colorTarget = new Color32(255, 255, 255, 255);
			colorAlphaTarget = colorTarget.a;
			colorTarget.a = 0f;
			colorAlphaFrom = 0f;
			colorProcessStatus = EColorPocessStatus.GoIn;
			colorChangeSpeed = 4f;
			colorProcess = 0f;
		}
		private void AnimColorDamage()
		{
			colorTarget = new Color32(255, 0, 0, 128);
			colorAlphaTarget = colorTarget.a;
			colorAlphaFrom = 0f;
			colorTarget.a = 0f;
			colorProcessStatus = EColorPocessStatus.GoIn;
			colorChangeSpeed = 4f;
			colorProcess = 0f;
		}
		/// <summary>
		/// Total time covers all repeats, e.g. a 0.8 s animation with needAnimHitNum 2 gives 2.4 s;
		/// it reads the same animation name that AnimAttack plays.
		/// </summary>
		public float GetAnimAttackTime()
		{
			string _strAnim = unit.activeAbility.configSystem.animation;
			if (prepareAttack)
			{
				_strAnim = unit.activeAbility.configSystem.prepareAttackAnimation;
			}
			else if (unit.activeAbility.HaveMechanic("prepareMode"))
			{
				_strAnim += "In";
			}
			var _trackAnim = skeletonAnimation.AnimationState.Data.SkeletonData.FindAnimation(_strAnim);
			float _time = _trackAnim.duration;
			return _time *( 1+ unit.needAnimHitNum);
		}
		public void GoToDamagedPos(bool _damageFromLeft, float _dist)
		{
		    float _xDist = _dist;
			if (_damageFromLeft)
			{
				_xDist = -_xDist;
			}
			// Target x is the action position shifted away from the damage side, e.g. fActionPos
			// 5, distance 12, damage from left gives x -7.
			Vector3 _targetPos = new Vector3(fActionPos + _xDist, -2.78f, 0);
			MoveTo(_targetPos, timeToForwardPace, EMoveTarget.ForwardPlane);
		}
		public bool IsMoveToPoint()
		{
			return moveToPoint;
		}
		/// <summary>
		/// Speed is distance over time, so a 6 unit move in 0.2 s runs at 30 units/s; Process
		/// carries it out.
		/// </summary>
		public void MoveTo(Vector3 _targetPos, float _moveTime, EMoveTarget _moveTarget)
		{
			moveTarget = _moveTarget;
			moveTargetPos = _targetPos;
			moveToPoint = true;
			Vector3 _dist = _targetPos - pos;
			moveSpeed = _dist.magnitude / _moveTime;
		}
		/// <summary>
		/// The default layer is restored only when the return time has passed, so the unit stays in
		/// front while it walks back.
		/// </summary>
		public void SetPlacePos(float fReturnTime = 0.5f)
		{
			moveDirAfterHit = false;
			TorroRen.me.UnitsAnimNormalSpeed();
			MoveTo(GetBackPos(), fReturnTime, EMoveTarget.BackPlane);
			SetRenderSortLayerDelay(TorroRen.layerUnitDefualt, fReturnTime,TorroRen.ilayerDefualt);
		}
		/// <summary>
		/// Switches to the front layer at once and hides buffs; arrival back home shows them again.
		/// </summary>
		public void GoToActionPos()
		{
			Vector3 _targetPos = new Vector3(fActionPos, -2.78f, 0);
			MoveTo(_targetPos, timeToForwardPace, EMoveTarget.ForwardPlane);
			SetRenderSortLayer(TorroRen.layerUnitFont, TorroRen.ilayerFront);
			buffsInfo.Hide();
		}
		/// <summary>
		/// Freezes the animation at time scale 0; ProcessAnimSpeed then raises it by
		/// _animSlowReturnSpeed per second, e.g. 2 gives full speed after 0.5 s.
		/// </summary>
		public void AnimSlowStart(float _animSlowReturnSpeed)
		{
			animSlowReturnSpeed = _animSlowReturnSpeed;
			bAnimSpeedProcess = true;
			animSpeed = 0;
			TrackEntry _current = skeletonAnimation.AnimationState.GetCurrent(0);
			if (_current != null)
			{
				_current.timeScale = animSpeed;
			}
		}
		public void AnimNormalSpeed()
		{
			bAnimSpeedProcess = false;
			TrackEntry _current = skeletonAnimation.AnimationState.GetCurrent(0);
			if (_current != null)
			{
				if (animState == EAnim.Idle)
				{
                    _current.timeScale = idleAnimSpeed;
				}
				else
				{
					_current.timeScale = 1;
				}
			}
		}
		/// <summary>
		/// The ramp ends at 1, not at the idle speed; AnimNormalSpeed is what restores
		/// idleAnimSpeed.
		/// </summary>
		public void ProcessAnimSpeed(float _dt)
		{
			if (!bAnimSpeedProcess)
			{
				return;
			}
			animSpeed += _dt * animSlowReturnSpeed;
			if (animSpeed >= 1f)
			{
				animSpeed = 1f;
				bAnimSpeedProcess = false;
			}
			TrackEntry _current = skeletonAnimation.AnimationState.GetCurrent(0);
			if (_current != null)
			{
				_current.timeScale = animSpeed;
			}
		}
		public void Shake()
		{
			moveDirAfterHit = true;
			bShake = true;
			fShakeProcess = 0;
		}
	}
}
