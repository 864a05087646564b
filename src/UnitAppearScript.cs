using System.Collections;
using Garvador;
using Garvador.System;
using Garvador.Battle;
using UnityEngine;
using UnityEngine.SceneManagement;
using DragAndDropController = Iratus.GameMenu.DragAndDropController;

/// <summary>
/// Placed on GO with Unit model and controls appear fx shaders
/// </summary>
public class UnitAppearScript : MonoBehaviour
{
	/// <summary>
	/// Position of unit in the parent
	/// </summary>
	public Transform pos;

	/// <summary>
	/// Current unit model root
	/// </summary>
	GameObject unit;

	/// <summary>
	/// Material that contains shaders variables
	/// </summary>
	MaterialPropertyBlock block;

	/// <summary>
	/// Mesh that contains material for shaders
	/// </summary>
	MeshRenderer rend;

	/// <summary>
	/// Variable of shader that controls the appearence of model
	/// </summary>
	int idDieProcess;
	int idBloodProcess;


	/// <summary>
	/// Special fx for appear and disappear
	/// </summary>
	public ParticleSystem parts;

	Texture texCraftGradient;
	Shader craftShader;



	private void Start()
	{
		craftShader = UnitsLoader.LoadCraftShader();
		texCraftGradient = Res.Instance().GetTexture("fx/tex_gradient_craft");
		idDieProcess = Shader.PropertyToID("_DieProcess");
		idBloodProcess = Shader.PropertyToID("_Blood");
	}

	/// <summary>
	/// Creates monster model
	/// </summary>
	/// <param name="systemConfig">Config of the unit with its model name</param>
	public void CreateUnit(UnitCSystem systemConfig, bool isVisible = false)
	{
		if (unit)
		{
			// Prefab clones end in "(Clone)", seven characters; if the mesh matches, the existing
			// model is kept and not created again.
			if (rend.name.Remove(rend.name.Length - 7) == systemConfig.mesh) return;
			Destroy(unit.gameObject);
		}

		GameObject prefab = UnitsLoader.LoadUnitPrefab(systemConfig.mesh);

		Vector3 newPos = pos.position;
		GameObject obj = Object.Instantiate(prefab, newPos, Quaternion.identity, pos.parent);
		// For example scale 1.3 gives 1.0.
		float scale = systemConfig.scale / 1.3f;
		float xScale = scale;
        if (systemConfig.flipMesh)
        {
            xScale = -xScale;
        }
		// Enemies are mirrored; with flipMesh set too, the two flips cancel out.
		if (systemConfig.enemy)
		{
			xScale = -xScale;
		}
		obj.transform.localScale = new Vector3(xScale, scale, scale);
		obj.GetComponent<Spine.Unity.SkeletonAnimation>().state.SetAnimation(0, "Idle", true);

		Spine.Unity.SkeletonRenderer skeleton = obj.GetComponent<Spine.Unity.SkeletonRenderer>();
		if (null == TorroRen.me)
		{
			// Outside battle, the craft shader is set on the shared atlas materials, which changes
			// them for every user; OnDisable calls ResetShaders to restore them.
			if(SceneManager.GetActiveScene().name != "battle")
			for (int i = 0; i < skeleton.skeletonDataAsset.atlasAssets.Length; i++)
			{
				for (int j = 0; j < skeleton.skeletonDataAsset.atlasAssets[i].materials.Length; j++)
				{
					skeleton.skeletonDataAsset.atlasAssets[i].materials[j].shader = craftShader;
				}
			}
		}


		rend = obj.GetComponent<MeshRenderer>();
		block = new MaterialPropertyBlock();
		int prop = Shader.PropertyToID("_DieGradientTex");
		block.SetTexture(prop, texCraftGradient);
		// 1 keeps the model fully dissolved until SetVisible or the appear coroutine runs; 0 shows
		// it at once.
		block.SetFloat(idDieProcess, isVisible?0:1);
		block.SetFloat(idBloodProcess, 0);
		rend.SetPropertyBlock(block);
		unit = obj;
	}

	/// <summary>
	/// Starts appear - particle - disappear of the current unit
	/// </summary>
	public void StartAnimation(System.Action onEndAnimation)
	{
		StartCoroutine(UnitAppear(onEndAnimation));
	}

	GameObject unit2;
	public Transform parent1;
	public Transform parent2;
	public Animator anim;

	IEnumerator StartAnim(GameObject prefab, System.Action onEndAnimation)
	{

		if (unit2)
		{
			parent2.position = new Vector3(10000, 10000);
			parent1.position = pos.position;
			Destroy(unit);
			unit = unit2;
			if (!unit)
			{
				unit = new GameObject();
				unit.transform.parent = transform;
			}
			unit.transform.parent = parent2;
			unit.name = "unit2";
			unit.transform.localPosition = Vector3.zero;
		}
		unit2 = prefab;
		unit2.transform.parent = parent1;
		unit2.transform.localPosition = Vector3.zero;
		unit2.name = "unit1";
		if (!unit)
			yield break;
		yield return null;
		anim.Play("Appear");
		yield return new WaitForSeconds(anim.GetCurrentAnimatorStateInfo(0).length);
		onEndAnimation.Invoke();
	}

	/// <summary>
	/// Holds blockade of drag and drop during monster model change
	/// </summary>
	IEnumerator UnitAppear(System.Action onEndAnimation)
	{
		parts.Play();
		float fDieSpeed = 1;
		float fDieProcess = 1;
		// Drag and drop is locked for the particle duration minus 0.2 seconds, and the callback
		// runs at the same moment.
		float lockLength = parts.main.duration - 0.2f;
		DragAndDropController.Instance.LockCustomAnim(lockLength);

		GLOBAL.Invoke(onEndAnimation, lockLength);
		// At speed 1 the fade out takes about one second, then a one second pause, then a fade
		// back in.
		while (fDieProcess > 0f)
		{
			fDieProcess -= Time.deltaTime * fDieSpeed;
			block.SetFloat(idDieProcess, fDieProcess);
			rend.SetPropertyBlock(block);
			yield return null;
		}
		yield return new WaitForSeconds(1f);
		fDieProcess = 0;
		while (fDieProcess < 1f)
		{
			fDieProcess += Time.deltaTime * fDieSpeed;
			block.SetFloat(idDieProcess, fDieProcess);
			rend.SetPropertyBlock(block);
			yield return null;
		}
	}

	public void SetVisible(bool isVisible)
	{
		block.SetFloat(idDieProcess, isVisible?0: 1);
		rend.SetPropertyBlock(block);
	}
}
