/*
 * Attaches an effect prefab to a unit's Spine skeleton. Init binds one or more BoneFollower
 * components to the unit's SkeletonRenderer, moves every child renderer onto the sorting layer and
 * object layer chosen by changeLayer, and can start a one-shot animation. Update then watches the
 * unit. If the unit is released, it destroys this object's own follower and drops the link. It
 * also counts down lifeTime, and on expiry it removes the effect from the unit drawer's linked
 * list and destroys the object. SetLayerByUnit moves low-layer children onto a given layer
 * afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

namespace Garvador
{
    public class CAUnitFxController : MonoBehaviour
    {
        /// <summary>
        /// This is only filled in the single-follower path of Init. In the child-follower path it
        /// stays null, so Update's release handling destroys nothing there.
        /// </summary>
        BoneFollower boneFollower;

        /// <summary>
        /// This stays null when Init got a null or released unit, and it is cleared again once the
        /// unit is released.
        /// </summary>
        Battle.Unit unit;

        /// <summary>
        /// When true, every BoneFollower in the children is bound to the skeleton and keeps its own
        /// bone. When false, only the follower on this object is used, and it gets the requested
        /// bone name.
        /// </summary>
        public bool clildBoneFollower;

        public enum EChangeLayer
        {
            None,
            FxBack,
            FxFront,
            FxWithPostProcess
        };

        public string bonesName = "Root";
        public string playAnim = string.Empty;
        public bool unitLinked;
        public EChangeLayer changeLayer = EChangeLayer.FxFront;

	    public float lifeTime = 3f;//< Время жизни эффекта. Если 0.0 - жить вечно :)

        public bool useOriginalRotationAndFlip;//< использовать начальное вращение и флип. НЕ СОСДАВАЙТЕ префаба без указания этого параметра!!!

        public void Init(Garvador.Battle.Unit _targetUnit)
        {
            // Falls back to the bone name set on the component, which is "Root" by default.
            Init(_targetUnit, bonesName);
        }
        public void Init(Battle.Unit _targetUnit, string _bonesName)
        {
            // An early return leaves the effect unattached, with its layers and animation
            // untouched. The lifeTime countdown in Update still runs.
            if(null == _targetUnit || _targetUnit.IsReleased())
            {
                return;
            }
            unit = _targetUnit;
            SkeletonRenderer skelRenderer = _targetUnit.GetGameObject().GetComponent<SkeletonRenderer>();
            if(clildBoneFollower)
            {
                BoneFollower[] bonesFollower = GetComponentsInChildren<BoneFollower>();
                foreach(BoneFollower tmpBonesFolower in bonesFollower)
                {
                    tmpBonesFolower.skeletonRenderer = skelRenderer;
                    tmpBonesFolower.Initialize();
                }
            }
            else
            {
                boneFollower = GetComponent<BoneFollower>();
                if(null != boneFollower)
                {
                    boneFollower.skeletonRenderer = skelRenderer;
                    boneFollower.SetBone(_bonesName);
                    // Rotation following is switched on before Initialize. When
                    // useOriginalRotationAndFlip is set, rotation and skeleton flip following are
                    // both turned off afterwards.
                    boneFollower.followBoneRotation = true;
                    boneFollower.Initialize();
                    if(useOriginalRotationAndFlip)
                    {
                        boneFollower.followBoneRotation = false;
                        boneFollower.followSkeletonFlip = false;
                    }
                }
            }
            if(EChangeLayer.None != changeLayer)
            {
                string layerName = "fx";
                // FxFront and FxBack differ only in sorting layer name and both use object layer
                // 8. FxWithPostProcess keeps the fx sorting layer but uses object layer 9.
                int layer = 8;
                switch (changeLayer)
                {
                    case EChangeLayer.FxFront:
                        layerName = "fx";
                        layer = 8;
                        break;
                    case EChangeLayer.FxBack:
                        layerName = "fxBack";
                        layer = 8;
                        break;
                    case EChangeLayer.FxWithPostProcess:
                        layerName = "fx";
                        layer = 9;
                        break;
                }
                // Every renderer in this object and its children is changed, including any
                // inactive ones.
                Renderer[] list = GetComponentsInChildren<Renderer>();
                for(int i = 0; i < list.Length; ++i)
                {
                    list[i].sortingLayerName = layerName;
                    list[i].gameObject.layer = layer;
                }
            }
            if(string.Empty != playAnim)
            {
                // When playAnim is set, a SkeletonAnimation must be on this same object. The
                // animation plays once on track 0.
                SkeletonAnimation anim = gameObject.GetComponent<SkeletonAnimation>();
                anim.AnimationState.SetAnimation(0, playAnim, false);
            }
        }

        void Update()
        {
            // When the unit is released, only the follower component is removed. The effect object
            // itself stays in place until its lifetime ends.
            if (null != unit && unit.IsReleased())
            {
                if(null != boneFollower)
                {
                    GameObject.Destroy(boneFollower);
                }
                unit = null;
            }
            // Only an exact 0 disables expiry. A negative starting value passes this check and
            // destroys the object on its first Update.
            if(0f != lifeTime)
            {
                lifeTime -= Time.smoothDeltaTime;
                if(lifeTime <= 0f)
                {
                    // The drawer list is only updated while the unit is still linked. After a
                    // release, unit is null here and the object is simply destroyed.
                    if(null != unit && null != unit.drawer)
                    {
                        unit.drawer.listLinkedFx.Remove(this);
                    }
                    GameObject.Destroy(gameObject);
                }
            }
        }




        // Установка слоя отрисовки
        public void SetLayerByUnit(int _layer)
        {
            Transform[] list = gameObject.GetComponentsInChildren<Transform>();            
            foreach (Transform tmpTr in list)
            {
                // Children already on a layer above 9 keep their layer, and all others are moved
                // to _layer.
                if (tmpTr.gameObject.layer > 9)
                {
                    continue;
                }
                tmpTr.gameObject.layer = _layer;
            }
            // After that pass, every CADispObject in the hierarchy is forced onto layer 9,
            // whatever _layer was.
            CADispObject[] dispObjList = gameObject.GetComponentsInChildren<CADispObject>();
            foreach (CADispObject tmpDispObject in dispObjList)
            {
                tmpDispObject.gameObject.layer = 9;
            }
        }
    }

}
