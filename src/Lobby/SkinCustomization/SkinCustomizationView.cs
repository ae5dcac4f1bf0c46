/*
 * Lobby screen that previews and edits the player's skin. On start it loads the saved SkinData,
 * sets each choice view's highest index from the head list and the colour count, subscribes to
 * their Selected events, applies the saved head and colours to the model, then shows the saved
 * indices in the choice views. Colours are applied per renderer through a MaterialPropertyBlock
 * that moves the base map's offset to a cell of a colour atlas. The edited data goes back to the
 * service when the view is destroyed.
 */
using System.Collections.Generic;
using Game.Infrastructure.Injection;
using Game.Infrastructure.Injection.ServiceLocator;
using UnityEngine;
using Game.Infrastructure.Utils;

namespace Game.Infrastructure.Core.Lobby.SkinCustomization
{
	public class SkinCustomizationView : MonoBehaviour
	{
		/// <summary>
		/// Unity's scale-and-offset vector for the base map: x and y are tiling, z and w the
		/// offset.
		/// </summary>
		private static readonly int BaseMapSt = Shader.PropertyToID("_BaseMap_ST");

		[SerializeField] private List<SerializedPair<GameObject, List<Renderer>>> _heads;
		[SerializeField] private List<Renderer> _bodyMainRenderers;
		[SerializeField] private int _colorsCount;

		[Header("Choices")]
		[SerializeField] private SkinCustomizationChoiceView _headChoice;
		[SerializeField] private SkinCustomizationChoiceView _headColorChoice;
		[SerializeField] private SkinCustomizationChoiceView _bodyMainColorChoice;

		private SkinData _skinData;

		private void Start()
		{
			_skinData = ServiceLocator.G.Get<ISkinCustomizationService>().GetSkinData();
		
			// SetMax takes the highest index, hence the minus one: with 4 heads the index runs 0
			// to 3.
			_headChoice.SetMax(_heads.Count - 1);
			_headColorChoice.SetMax(_colorsCount - 1);
			_bodyMainColorChoice.SetMax(_colorsCount - 1);

			_headChoice.Selected += OnHeadChosen;
			_headColorChoice.Selected += OnHeadColorChosen;
			_bodyMainColorChoice.Selected += OnBodyMainColorChosen;
		
			OnHeadChosen(_skinData.Head);
			OnHeadColorChosen(_skinData.HeadColor);
			OnBodyMainColorChosen(_skinData.BodyColorMain);
		
			_headChoice.SetInitialChoice(_skinData.Head);
			_headColorChoice.SetInitialChoice(_skinData.HeadColor);
			_bodyMainColorChoice.SetInitialChoice(_skinData.BodyColorMain);
		}

		private void OnHeadChosen(int index)
		{
			foreach (var serializedPair in _heads)
			{
				serializedPair.Key.SetActive(false);
			}
		
			_skinData.Head = index;
			_heads[index].Key.SetActive(true);
			// Colour is applied only to the visible head's renderers, so the newly shown head
			// needs the current colour reapplied.
			OnHeadColorChosen(_skinData.HeadColor);
		}

		private void OnHeadColorChosen(int index)
		{
			_skinData.HeadColor = index;

			foreach (Renderer headRenderer in _heads[_skinData.Head].Value)
			{
				var block = new MaterialPropertyBlock();
				// Reading the existing block first keeps any other overrides already set on this
				// renderer.
				headRenderer.GetPropertyBlock(block);
				block.SetVector(BaseMapSt, AtlasOffset(_skinData.HeadColor));
				headRenderer.SetPropertyBlock(block);
			}
		}

		private void OnBodyMainColorChosen(int index)
		{
			_skinData.BodyColorMain = index;

			foreach (Renderer bodyMainRenderer in _bodyMainRenderers)
			{
				var block = new MaterialPropertyBlock();
				bodyMainRenderer.GetPropertyBlock(block);
				block.SetVector(BaseMapSt, AtlasOffset(_skinData.BodyColorMain));
				bodyMainRenderer.SetPropertyBlock(block);
			}
		}

		/// <summary>
		/// The colours sit four to a row of the atlas: colour 3 is the last of the first row,
		/// colour 4 the first of the next.
		/// </summary>
		private static Vector4 AtlasOffset(int color)
		{
			// Tiling stays 1,1; for colour 5 the x offset is 1.25 % 1 = 0.25 and the y offset 0.25
			// + 0.25 * 1 = 0.5, for colour 0 they are 0 and 0.25.
			return new Vector4(1, 1, 0.25f * color % 1, 0.25f + (0.25f * Mathf.FloorToInt(color * 0.25f)));
		}

		private void OnDestroy()
		{
			// Changes reach the save file only here, when the view is destroyed.
			ServiceLocator.G.Get<ISkinCustomizationService>().SetSkinData(_skinData);
			_headChoice.Selected -= OnHeadChosen;
			_headColorChoice.Selected -= OnHeadColorChosen;
			_bodyMainColorChoice.Selected -= OnBodyMainColorChosen;
		}
	}
}
