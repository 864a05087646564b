/*
 * Drives one tile of the 2D map. Init (or InitForEditor in the editor) places, scales and rotates
 * the tile, collects its colliders and sets up a per-renderer material property block, and must
 * run before any other method uses those fields. SetShowStatus and SetSelect tint the tile and its
 * content. ShowContent turns the node's trigger string into a prefab that sits under one shared
 * "objects" transform. Glow and Process pulse a glow sprite, SetActive drives the content animator
 * and colliders, and the door lookups query the doors list.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Garvador.System;

namespace Garvador.Map{
    public class CAMapElement : MonoBehaviour 
    {
        /// <summary>
        /// Static, so every element shares one parent. It is created on first access and hung under
        /// the grandparent of whichever element asks first, one unit back on z.
        /// </summary>
        static Transform _objectParent;
        Transform  objectParent 
        {
            get{
                if(null == _objectParent)
                {
                    _objectParent = new GameObject("objects").transform;
                    _objectParent.position = Vector3.back;
                    _objectParent.parent = transform.parent.parent;
                }
                return _objectParent;
            }
        }

        public GameObject actionPos;

        public List<MapDoor> doors = new List<MapDoor>();
        public SpriteRenderer glow=null;

         SpriteRenderer spriteRenderer;
         MaterialPropertyBlock blockMaterial;
         Collider2D[] colliders;

        public MapEData nodeData = new MapEData();

        Animator contentAnimator;
        GameObject goContent;
        bool bContentShowed = false;

        int iGlow = -1;
    	
        /// <summary>
        /// Scale starts at 1.5 on every axis and a flip bit negates one axis. For example, FLIP_X
        /// set gives (-1.5, 1.5, 1.5). _rotate counts quarter turns, so 3 gives 270 degrees about
        /// z. Outside the editor all child colliders start disabled.
        /// </summary>
        public void Init( int _flip , int _rotate , float _posX, float _posY , bool _editor )
        {
            if(null != glow)
            {
                glow.gameObject.SetActive(false);
            }

            spriteRenderer = GetComponent<SpriteRenderer>();
            colliders = GetComponentsInChildren<Collider2D>();

            if (!_editor)
            {
                Array.ForEach(colliders, c => c.enabled = false);
            }

            //setup material
            blockMaterial = new MaterialPropertyBlock();
            blockMaterial.SetFloat("_OverideColorAlpha", 0);
            blockMaterial.SetTexture("_MainTex", spriteRenderer.sprite.texture);
            spriteRenderer.SetPropertyBlock(blockMaterial);
            //setup
            Transform t = GetComponent<Transform>();
            float iScale = 1.5f; 
            Vector3 xs = new Vector3(iScale, iScale, iScale);
            if ((MapEData.FLIP_X & _flip) > 0)
            {
                xs.x = -xs.x;
            }
            if ((MapEData.FLIP_Y & _flip) > 0)
            {
                xs.y = -xs.y;
            }
            t.localScale = xs;
            Vector3 vRot = new Vector3(0, 0, _rotate * 90);
            t.localEulerAngles = vRot;
            t.localPosition = new Vector3(_posX, _posY);
        }

        /// <summary>
        /// Same setup as Init, but colliders stay enabled and the transform is left alone. It ends
        /// with Glow = 0, which expects glow to be assigned.
        /// </summary>
        public void InitForEditor()//just for editor
        {
            if (null != glow)
            {
                glow.gameObject.SetActive(false);
            }
            colliders = GetComponentsInChildren<Collider2D>();
            Array.ForEach(colliders, c => c.enabled = true);
            spriteRenderer = GetComponent<SpriteRenderer>();
            //setup material
            blockMaterial = new MaterialPropertyBlock();
            blockMaterial.SetFloat("_OverideColorAlpha", 0);
            blockMaterial.SetTexture("_MainTex", spriteRenderer.sprite.texture);
            spriteRenderer.SetPropertyBlock(blockMaterial);

            Glow = 0;
        }

        /// <summary>
        /// The setter ignores a repeated value. 0 hides the glow sprite, while 1 and 2 show it;
        /// other values only store the number. Process(0) then applies the colour at once instead
        /// of waiting for the next tick.
        /// </summary>
        public int Glow { 
            get{ 
                return iGlow; 
            }

            set{
                if(value == iGlow) return;
               iGlow= value;
                switch( value)
                {
                    case 0:
                    glow.gameObject.SetActive(false);
                    break;
                    case 1:
                    glow.gameObject.SetActive(true);
                    break;
                    case 2:
                    glow.gameObject.SetActive(true);
                    break;
                }
                Process(0);
            } 
        }
		
    	/// <summary>
    	/// The current status is re-applied first so the colour is reset before brightening.
    	/// Otherwise repeated selection would compound the 1.3 factor. For example, grey 0.5
    	/// becomes 0.65, and alpha is untouched.
    	/// </summary>
    	public void SetSelect( bool _b)
        {
            SetShowStatus(nodeData.showStatus);
            if(_b)
            {
                Color c = spriteRenderer.color;
                float fx = 1.3f;
                c.r *= fx;
                c.g *= fx;
                c.b *= fx;
                spriteRenderer.color = c;
                blockMaterial.SetFloat("_OverideColorAlpha", 0);
                spriteRenderer.SetPropertyBlock(blockMaterial);
            }
                
        }

        /// <summary>
        /// The status is stored even when the renderer is missing, i.e. before Init. Hide and
        /// status 1 dim both the tile and its content to half grey at half alpha, set override
        /// alpha 0.7 and disable the colliders. Show dims the tile but leaves the content fully
        /// white and does not change the colliders. Other values only store the status.
        /// </summary>
        public void SetShowStatus(int _status)
        {
            nodeData.showStatus = _status;
            if(!spriteRenderer)
            {
                return;
            }
            switch(_status)
            {
                case MapEData.SHOWSTATUS_HIDE: //no show (close)
                case 1: //opened
                {
                    ShowContent(false);

                    spriteRenderer.color = new Color(0.5f,0.5f,0.5f,0.5f);

                    blockMaterial.SetFloat("_OverideColorAlpha", 0.7f);
                    
                    gameObject.SetActive(true);

                    if(goContent)
                    {
					Array.ForEach(goContent.GetComponentsInChildren<SpriteRenderer>(), sr => {
                            sr.color = new Color(0.5f,0.5f,0.5f,0.5f);
						});
                    }
                    
        			Array.ForEach(colliders, c => c.enabled = false);

                }
                break;
                case MapEData.SHOWSTATUS_SHOW: //visible but do not touchable (open but on another road)
                {
                    ShowContent(false);

                    spriteRenderer.color =new Color(0.5f,0.5f,0.5f,0.5f);
                    blockMaterial.SetFloat("_OverideColorAlpha", 0);
                    gameObject.SetActive(true);
                    if(goContent)
                    {
				        Array.ForEach(goContent.GetComponentsInChildren<SpriteRenderer>(), sr => {
                            sr.color = new Color(1f,1f,1f,1f);
					    });
                    }
                }
                break;

            }

            // The block is pushed once, after whichever branch changed it.
            spriteRenderer.SetPropertyBlock(blockMaterial);
        }

        /// <summary>
        /// Runs once unless forced. The flag is set before any work, so a node whose trigger maps
        /// to no prefab is also marked as done. An unknown trigger leaves any existing content in
        /// place.
        /// </summary>
        public void ShowContent(bool force = false)
        {
            if(bContentShowed && !force)
            {
                return;
            }
            bContentShowed = true;
            string sGUIDesc = string.Empty;

            if( string.Empty != nodeData.trigger)
            {
                string okPrefab = string.Empty;
                switch(nodeData.trigger)
                {
                    case "battle":
                    case "key":
                    
                        okPrefab = "battle";
                        // For battle and key nodes, a Boss or Elite icon in the battle config
                        // picks its own prefab. Otherwise the prefab stays "battle" and iconSid is
                        // kept to choose the portrait.
                        if(nodeData.triggerValue != string.Empty)
                        {
                            BattleConfig bc = Configs.Battle(nodeData.triggerValue);
                            if(null != bc)
                            {
                                if(bc.icon == BattleConfig.BattleType.Boss)
                                {
                                    okPrefab = "boss";
                                }else if(bc.icon == BattleConfig.BattleType.Elite)
                                {
                                    okPrefab = "elite";
                                }else{
                                    sGUIDesc = bc.iconSid;
                                }
                            }
                        }

                    break;
                    case "treasure":
                    okPrefab = "treasure";
                    break;
                    case "event":
                    okPrefab = "event_bad";
                    break;
                    case "altar":
                    okPrefab = "altar";
                    break;
                    case "sacrifice_altar":
                    okPrefab = "sacrifice_altar";
                    break;
                    case "fountain":
                    okPrefab = "fountain";
                    break;
                    case "grave":
                    okPrefab = "grave";
                    break;
                    case "exit": //exit
                    case "end":
                    okPrefab = "exit";
                    break;
                }

                if(string.Empty != okPrefab)
                {
                    if(goContent != null)
                    {
                        Destroy(goContent);
                    }
                    
                    // The content is placed at the action position, offset by -0.01 on z, under
                    // the shared parent rather than under this element.
                    goContent = Res.Instance().InstPref("map2d/objects/"+okPrefab,GetActionPos()+new Vector3(0,0,-0.01f), objectParent);

                    if(null != goContent)
                    {
                        contentAnimator = goContent.GetComponent<Animator>();
                        CAMapElementPopupShowing sp = goContent.GetComponentInChildren<CAMapElementPopupShowing>();
                        // The popup's hover callback hands back this element as its source.
                        sp.onHover += () => {return this;};
                    }

                    if("battle" == okPrefab)
                    {

                        // A leading "elite_" or "tutorial_" is stripped from iconSid. For example,
                        // "elite_orc" loads "map2d/portraits/map_portraits_orc".
                        goContent.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().sprite = 
                        Res.Instance().GetSprite("map2d/portraits/map_portraits_"+ ( sGUIDesc.StartsWith("elite_") ? sGUIDesc.Substring(6): (sGUIDesc.StartsWith("tutorial_") ? sGUIDesc.Substring(9) : sGUIDesc)));
                    }
                }
            }

        }

        /// <summary>
        /// Replaces the popup text with the raw trigger value.
        /// </summary>
        public void ShowDebugInfo()
        {
            if( goContent )
            {
                CAMapElementPopupShowing sp = goContent.GetComponentInChildren<CAMapElementPopupShowing>();
                sp.description =nodeData.triggerValue;
            }
        }

        /// <summary>
        /// Gives the content the negated euler angles of this element's local rotation.
        /// </summary>
        void SetRotation()
        {
            Quaternion qLoc = goContent.transform.localRotation;
            qLoc.eulerAngles = -(transform.localRotation.eulerAngles);
            goContent.transform.localRotation = qLoc ;
        }

        /// <summary>
        /// Setting the flag means a later unforced ShowContent will not recreate the content.
        /// </summary>
        public void RemoveContent()
    	{
            bContentShowed = true;
            if( null != goContent )
            {
                Destroy(goContent);
                goContent = null;
		    }
    	}
    	

        /// <summary>
        /// Falls back to the element's own position when no action point is assigned.
        /// </summary>
        public Vector3 GetActionPos(){
            if(null != actionPos)
            {
            return actionPos.transform.position ;
            }
        
            return transform.position;
        }

        /// <summary>
        /// The pairing test is left to each door's IsBetween. The first door that matches answers
        /// true.
        /// </summary>
        public bool IsHaveDoorTo(CAMapElement _element)
        {
            for(int k=0;k<doors.Count;k++)
            {
                if(doors[k].IsBetween(this, _element))
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Alpha pulses as 0.5 ± 0.1 via sin(5t), one cycle about every 1.26 s. Glow 2 uses lighter
        /// RGB, 0.75 instead of 0.5, and glow 0 leaves the colour as it is.
        /// </summary>
        public void Process(float dt)
        {
            switch( iGlow)
            {
                case 0:
                {
                }
                break;
                case 1:
                {
                    glow.color = new Color(0.5f,0.5f,0.5f,0.5f+Mathf.Sin(Time.time* 5)*0.1f);

                }
                break;

                case 2:
                {
                    glow.color = new Color(0.75f,0.75f,0.75f,0.5f+Mathf.Sin(Time.time* 5)*0.1f);
                }
                break;

            }
        }

        /// <summary>
        /// Matches _to at either end of a door and returns the first such door, or null when none
        /// matches.
        /// </summary>
        public MapDoor GetDoorTo(CAMapElement _to)
        {
            for(int i=0;i<doors.Count;i++)
            {
                MapDoor md = doors[i];
                if( (md.elementTo == _to)
                || (md.elementFrom == _to))
                {
                    return md;
                }
            }
            return null;
        }


        bool isActive;
        /// <summary>
        /// The animator bool and the colliders change only while the content animator is active and
        /// enabled, but the value is always stored. OnEnable re-applies it, so a change made while
        /// disabled takes effect on re-enable.
        /// </summary>
        public void SetActive(bool _isActive) 
        {
            if( contentAnimator && contentAnimator.isActiveAndEnabled )
            {
                contentAnimator.SetBool("active", _isActive);
                Array.ForEach(colliders, c => c.enabled = _isActive);
            }
            isActive = _isActive;
            
        }

        void OnEnable()
        {
            SetActive(isActive);
        }

        /// <summary>
        /// The content lives under the shared parent, not under this element, so it would outlive
        /// the element unless destroyed here.
        /// </summary>
        void OnDestroy()
        {
            if(goContent)
            {
                Destroy(goContent);
            }
        }
    }

}
