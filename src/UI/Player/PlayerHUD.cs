/*
 * Drives the local player's HUD: a charge bar and percentage, timed banners for ship and quota
 * events, a countdown and the lose panel. Start wires the static ship events for the HUD's whole
 * lifetime. The quota service and the player's charge and spectating events are wired in
 * Subscribe, which runs when the local player spawns or at once if one already exists, and
 * Unsubscribe unwires them. The services come from the service locator inside Subscribe, so they
 * stay null until a player has been seen. Spectating deactivates the whole HUD, which runs
 * OnDisable and clears the countdown.
 */
using System;
using System.Collections;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Charge;
using Game.Infrastructure.Core.Quota;
using Game.Infrastructure.Core.Ship;
using Game.Infrastructure.Core.Services.Money;
using Game.Infrastructure.Injection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Infrastructure.Core.UI.Player
{
    using Ship = Game.Infrastructure.Core.Ship;

    public class PlayerHUD: MonoBehaviour
    {
        [SerializeField] private TMP_Text _healthText;
        [SerializeField] private Image _healthFillImage;
        [SerializeField] private LosePanel _losePanel;

        [SerializeField] private CanvasGroup _attentionPanel;
        [SerializeField] private TMP_Text _attentionText;

        [SerializeField] private CanvasGroup _arrivedPanel;
        [SerializeField] private TMP_Text _arrivedDaysRemainingText;
        
        [SerializeField] private CanvasGroup _paymentOverduePanel;
        
        [SerializeField] private CanvasGroup _orderEndPanel;
        [SerializeField] private TMP_Text _orderRevenueText;

        [SerializeField] private CanvasGroup _newQuotaPanel;

        [Header("Stamina")]
        [SerializeField] private Image _staminaFillImage;
        [SerializeField] private CanvasGroup _staminaCanvas;
        [SerializeField] private float _staminaFadeSpeed = 5f; 

        private IMoneyService _moneyService;
        private IQuotaService _quotaService;

        private IDisposable _moneySubscription;
        private IDisposable _staminaSubscription;
        private Coroutine _attentionRoutine;
        private Sequence _attentionSequence;
        /// <summary>
        /// Alpha that UpdateStaminaUI picks for the stamina canvas: 0 when stamina is full, 1
        /// otherwise.
        /// </summary>
        private float _targetStaminaAlpha = 0f;    

        private void Start()
        {
            SteamPlayer.LocalPlayerSpawned += Subscribe;
            SteamPlayer.LocalPlayerDestroyed += Unsubscribe;

            // These ship events are static, so they stay hooked to this HUD until OnDestroy
            // removes them.
            Ship.Ship.ClientCloseRequired += PlayAttention;
            Ship.Ship.ClientArrived += PlayArrived;
            Ship.Ship.ClientReturned += OnOrderEnd;

            if (SteamPlayer.Instance)
            {
                Subscribe(SteamPlayer.Instance);
            }
        }

        private void Subscribe(SteamPlayer player)
        {
            player.SpectatingChanged += OnSpectatingChanged;
            // Called directly so the HUD is shown on spawn whatever state it was left in.
            OnSpectatingChanged(false);

            _moneyService = ServiceLocator.G.Get<IMoneyService>();
            _quotaService = ServiceLocator.G.Get<IQuotaService>();

            _quotaService.ClientLose += OnLose;
            _quotaService.ClientExpired += OnExpired;
            _quotaService.ClientNewQuota += OnNewQuota;

            if (player.TryGetComponent(out PlayerCharge playerCharge))
            {
                playerCharge.ClientChargeChanged += OnHealthChanged;
                // Shows the current charge at once instead of waiting for the first change event.
                OnHealthChanged(playerCharge.Charge);
            }
        }
        
        private void UpdateStaminaUI(float currentStamina, float maxStamina)
        {
            // The fill is the stamina fraction, so 3 of 10 gives 0.3; the canvas target alpha
            // stays 1 until stamina reaches its maximum.
            if (_staminaFillImage != null)
                _staminaFillImage.fillAmount = currentStamina / maxStamina;

            if (_staminaCanvas != null)
            {
                _targetStaminaAlpha = (currentStamina >= maxStamina) ? 0f : 1f;
            }
        }

        private void PlayAttention(float time)
        {
            // StartCoroutine cannot start on an inactive object, as when the HUD is hidden while
            // spectating, so the request is dropped.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            // A new request restarts the countdown: the old routine and its looping tween are
            // stopped so two never run or fade the same panel.
            if (_attentionRoutine != null)
            {
                StopCoroutine(_attentionRoutine);
            }
            _attentionSequence?.Kill();
            
            _attentionRoutine = StartCoroutine(AttentionRoutine(time));
        }
        
        private void PlayArrived(int days)
        {    
            _arrivedPanel.gameObject.SetActive(true);
            _arrivedDaysRemainingText.text = days.ToString();
            _arrivedPanel.alpha = 1f;
            
            var sequence = DOTween.Sequence();
                    
            // The first fade goes from 1 to 1, so it only holds the panel fully visible for 2
            // seconds before the 2-second fade out hides it.
            sequence.Append(_arrivedPanel.DOFade(endValue: 1f, duration: 2f))
                .Append(_arrivedPanel.DOFade(endValue: 0f, duration: 2f))
                .OnComplete(()=> _arrivedPanel.gameObject.SetActive(false));
        }

        /// <summary>
        /// Stops the countdown and its yoyo tween, and forces the panel off.
        /// </summary>
        private void OnDisable()
        {
            if (_attentionRoutine != null)
            {
                StopCoroutine(_attentionRoutine);
            }
            _attentionSequence?.Kill();
            
            // The coroutine stops with the object anyway, but without this the panel would show
            // again when the HUD is turned back on.
            _attentionPanel.gameObject.SetActive(false);
        }

        private IEnumerator AttentionRoutine(float time)
        {
            _attentionPanel.gameObject.SetActive(true);

            float timer = time;

            var sequence = _attentionSequence = DOTween.Sequence();

            // Fades the panel to 0 over 1 second and back again, endlessly, as a blink; it is
            // killed when the countdown ends or the HUD is disabled.
            sequence.Append(_attentionPanel
                    .DOFade(endValue: 0f, duration: 1f)
                    .SetEase(Ease.InQuad))
                .SetLoops(loops: -1, loopType: LoopType.Yoyo);

            // Counts down by frame time and shows the rounded seconds: with 10 and a short frame,
            // the first frame shows 10, and the last frames show 0 until the timer drops below
            // zero and the loop ends.
            while (timer >= 0)
            {
                timer -= Time.deltaTime;
                _attentionText.text = Mathf.RoundToInt(timer).ToString();

                yield return null;
            }

            sequence.Kill();
            _attentionPanel.gameObject.SetActive(false);
        }

        private void OnNewQuota()
        {
            _newQuotaPanel.gameObject.SetActive(true);
            // Reset to 1 so the 5-second fade to 0 starts fully visible.
            _newQuotaPanel.alpha = 1f;

            _newQuotaPanel.DOFade(endValue: 0f, duration: 5f)
                .OnComplete(()=> _newQuotaPanel.gameObject.SetActive(false));
        }

        private void OnLose()
        {
            _losePanel.Show();
        }

        private void OnSpectatingChanged(bool isSpectating)
        {
            // Toggles the whole HUD object, which stops its coroutines and runs OnDisable.
            gameObject.SetActive(!isSpectating);
        }

        private void OnHealthChanged(float health)
        {
            // The fill is the charge over PlayerCharge.MaxCharge, while the text shows the charge
            // itself rounded, so 37.6 shows as 38%.
            _healthFillImage.fillAmount = health / PlayerCharge.MaxCharge;
            _healthText.text = $"{Mathf.RoundToInt(health)}%";
        }
        
        private void Unsubscribe(SteamPlayer player)
        {
            player.SpectatingChanged -= OnSpectatingChanged;
            // Hides the HUD once the local player is gone.
            OnSpectatingChanged(true);

            _moneySubscription?.Dispose();
            _staminaSubscription?.Dispose();
            
            // Needs Subscribe to have run first, since _quotaService is only fetched there.
            _quotaService.ClientLose -= OnLose;
            _quotaService.ClientExpired -= OnExpired;
            _quotaService.ClientNewQuota -= OnNewQuota;
            
            if (player.TryGetComponent(out PlayerCharge playerCharge))
            {
                playerCharge.ClientChargeChanged -= OnHealthChanged;
            }
        }

        private void OnOrderEnd(int cash)
        {
            _orderEndPanel.gameObject.SetActive(true);
            // The same hold-then-fade as the arrival banner: 2 seconds at full alpha, then 2
            // seconds to 0, with the revenue shown as a whole number.
            _orderEndPanel.alpha = 1f;

            _orderRevenueText.text = cash.ToString();
            
            var sequence = DOTween.Sequence();
            
            sequence.Append(_orderEndPanel.DOFade(endValue: 1f, duration: 2f))
                .Append(_orderEndPanel.DOFade(endValue: 0f, duration: 2f))
                .OnComplete(()=> _orderEndPanel.gameObject.SetActive(false));
        }

        private void OnExpired()
        {
            _paymentOverduePanel.gameObject.SetActive(true);
            
            // Blinks the overdue panel by fading it to 0 over 1 second and back, with no loop
            // limit.
            DOTween.Sequence()
                .Append(_paymentOverduePanel
                    .DOFade(endValue: 0f, duration: 1f)
                    .SetEase(Ease.InQuad))
                .SetLoops(loops: -1, loopType: LoopType.Yoyo)
                .OnComplete(()=> _paymentOverduePanel.gameObject.SetActive(false));
        }

        private void OnDestroy()
        {
            SteamPlayer.LocalPlayerSpawned -= Subscribe;
            SteamPlayer.LocalPlayerDestroyed -= Unsubscribe;

            Ship.Ship.ClientCloseRequired -= PlayAttention;
            Ship.Ship.ClientArrived -= PlayArrived;
            Ship.Ship.ClientReturned -= OnOrderEnd;
            
            _moneySubscription?.Dispose();
            _staminaSubscription?.Dispose();

            // Destroyed before the local player, as on a scene change: its handlers come off it too.
            if (SteamPlayer.Instance && _quotaService != null)
                Unsubscribe(SteamPlayer.Instance);
        }
    }
}
