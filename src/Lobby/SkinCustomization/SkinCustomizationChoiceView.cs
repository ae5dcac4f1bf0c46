/*
 * Steps through a list of choice panels with next and previous buttons, showing only the panel at
 * the current index and raising Selected with the new index after each button step. The upper
 * bound comes from SetMax, not from the list length, so the index can pass the last panel;
 * SetChoice then hides every panel and logs an error.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game.Infrastructure.Utils;

namespace Game.Infrastructure.Core.Lobby.SkinCustomization
{
	public class SkinCustomizationChoiceView : MonoBehaviour
	{
		[SerializeField] private Button _nextButton;
		[SerializeField] private Button _prevButton;

		[SerializeField] private List<RectTransform> _choices;

		private int _max;
		private int _currentIndex;

		public event Action<int> Selected;

		private void Start()
		{
			_nextButton.onClick.AddListener(OnNextButtonClicked);
			_prevButton.onClick.AddListener(OnPrevButtonClicked);
		}
	
		/// <summary>
		/// Does not raise Selected and does no range check; the index must be zero or more.
		/// </summary>
		public void SetInitialChoice(int index)
		{
			_currentIndex = index;
			SetChoice();
		}
	
		private void OnNextButtonClicked()
		{
			// _max is the highest allowed index, inclusive: after SetMax(3) the index stops at 3.
			if(_currentIndex >= _max) return;
			_currentIndex++;
			SetChoice();
			Selected?.Invoke(_currentIndex);
		}

		private void OnPrevButtonClicked()
		{
			if(_currentIndex <= 0) return;
			_currentIndex--;
			SetChoice();
			Selected?.Invoke(_currentIndex);
		}

		private void SetChoice()
		{
			// Every panel is hidden first, so at most one is visible afterwards.
			foreach (RectTransform rectTransform in _choices)
			{
				rectTransform.gameObject.SetActive(false);
			}

			if (_currentIndex >= _choices.Count)
			{
				this.LogError("Not enough choices");
				return;
			}

			_choices[_currentIndex].gameObject.SetActive(true);
		}

		public void SetMax(int max)
		{
			_max = max;
		}

		private void OnDestroy()
		{
			_nextButton.onClick.RemoveListener(OnNextButtonClicked);
			_prevButton.onClick.RemoveListener(OnPrevButtonClicked);
		}
	}
}
