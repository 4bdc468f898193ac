/*
 * Plays a reward reveal. A caller fills a queue with booster or resource rewards, followed by
 * cards, and a backdrop fades in; each queued reward is then shown in turn. Every item's Show
 * receives NextItem as its completion callback, so control loops through the queue until it is
 * empty, and then Close fades everything out. Before the first card, a chest sprite picked by card
 * count scales up, switches to its open sprite and shakes. A tap is forwarded to the current
 * item's Hide.
 */
using System.Collections.Generic;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class ChestController : MonoBehaviour
{
    public class ChestBoosterData
    {
        public TournamentBoostBase BoostItem;
        public int Count;
    }

    /// <summary>
    /// One queued reward: a card when Card is set, otherwise a counted item shown with Value.
    /// </summary>
    private class QueueItem
    {
        public IChestItem ChestItem;
        public uint Value;
        public TechCard Card;

        public bool IsCard => Card != null;
    }

    [SerializeField] private Sprite _chestGold;
    [SerializeField] private Sprite _chestSilver;
    [SerializeField] private Sprite _chestSimple;
    [SerializeField] private Sprite _chestGoldOpen;
    [SerializeField] private Sprite _chestSilverOpen;
    [SerializeField] private Sprite _chestSimpleOpen;

    [SerializeField] private Image _chestImage;
    [SerializeField] private RectTransform _chestTransform;
    [SerializeField] private ChestCardItem _cardItem;
    [SerializeField] private ChestItem _powerItem;
    [SerializeField] private ChestItem _lampsItem;
    [SerializeField] private ChestItem _bombItem;
    [SerializeField] private ChestItem _autotapItem;
    [SerializeField] private ChestItem _x2Item;
    [SerializeField] private Image _selfImage;

    private static ChestController _instance;
    /// <summary>
    /// Found among ReferencesHolder's children, including inactive ones, so it can resolve before
    /// this object's Awake runs; Awake then assigns it directly.
    /// </summary>
    public static ChestController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = ReferencesHolder.Instance.GetComponentInChildren<ChestController>(true);
            }
            return _instance;
        }
        private set => _instance = value;
    }

    private Queue<QueueItem> _queue;
    private QueueItem _queueItem;

    /// <summary>
    /// Card total for the current reveal, used only to pick the chest sprites.
    /// </summary>
    private int _cardCount;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Boosters are queued before every card, in array order; a booster whose Boost code matches
    /// none of the three cases is skipped. Each matching item gets the booster's transform as its
    /// end target.
    /// </summary>
    public void ShowLeague(TechCard[] cards, ChestBoosterData[] boostersPoints)
    {
        _cardCount = cards.Length;

        // Capacity is only an initial size; the queue grows if more items are added.
        _queue = new Queue<QueueItem>(cards.Length + 2);

        for (int i = 0; i < boostersPoints.Length; i++)
        {
            ChestBoosterData boost = boostersPoints[i];

            switch (boost.BoostItem.Boost)
            {
                case "x":
                    _x2Item.SetEnd(boost.BoostItem.transform as RectTransform);
                    _queue.Enqueue(new QueueItem { ChestItem = _x2Item, Value = (uint)boost.Count });
                    break;
                case "a":
                    _autotapItem.SetEnd(boost.BoostItem.transform as RectTransform);
                    _queue.Enqueue(new QueueItem { ChestItem = _autotapItem, Value = (uint)boost.Count });
                    break;
                case "b":
                    _bombItem.SetEnd(boost.BoostItem.transform as RectTransform);
                    _queue.Enqueue(new QueueItem { ChestItem = _bombItem, Value = (uint)boost.Count });
                    break;
            }
        }


        for (int i = 0; i < cards.Length; i++)
        {
            _queue.Enqueue(new QueueItem { ChestItem = _cardItem, Card = cards[i] });
        }

        // The chest is hidden here so that NextItem sees it as not yet shown and opens it before
        // the first card.
        _selfImage.SetAlpha(0);
        _chestImage.SetAlpha(0);
        _chestImage.enabled = false;
        gameObject.SetActive(true);

        // The queue starts only after the backdrop reaches 0.6 alpha.
        _selfImage
            .DOFade(0.6f, 0.5f)
            .OnComplete(NextItem);
    }

    /// <summary>
    /// Power and lamps are queued only when positive, power first. With no cards and both values
    /// zero the queue is empty, and NextItem closes at once.
    /// </summary>
    public void Show(TechCard[] cards, uint power, uint lamps)
    {
        _cardCount = cards.Length;

        _queue = new Queue<QueueItem>(cards.Length + 2);

        if (power > 0) _queue.Enqueue(new QueueItem { ChestItem = _powerItem, Value = power });
        if (lamps > 0) _queue.Enqueue(new QueueItem { ChestItem = _lampsItem, Value = lamps });


        for (int i = 0; i < cards.Length; i++)
        {
            _queue.Enqueue(new QueueItem { ChestItem = _cardItem, Card = cards[i] });
        }

        _selfImage.SetAlpha(0);
        _chestImage.SetAlpha(0);
        _chestImage.enabled = false;
        gameObject.SetActive(true);

        _selfImage
            .DOFade(0.6f, 0.5f)
            .OnComplete(NextItem);
    }

    private void NextItem()
    {
        if (_queue.Count == 0)
        {
            Close();
            return;
        }
        // _queueItem stays set until Close, so OnTap reaches the item currently on screen.
        _queueItem = _queue.Dequeue();

        if (_queueItem.IsCard)
        {
            (_queueItem.ChestItem as ChestCardItem).Card = _queueItem.Card;
        }
        else
        {
            (_queueItem.ChestItem as ChestItem).Value = _queueItem.Value;
        }

        // The chest opens once per reveal, at the first card, because _chestImage.enabled stays
        // true afterwards; items queued ahead of the cards play without it.
        if (_queueItem.IsCard && !_chestImage.enabled)
        {
            ShowChest();
        }
        else
        {
            PerformStep();
        }
    }
    
    /// <summary>
    /// Passing NextItem as the callback is what advances the loop.
    /// </summary>
    private void PerformStep()
    {
        _queueItem.ChestItem.Show(NextItem);
    }

    private void ShowChest()
    {
        // For example, 2 cards give silver, 3 or 5 give gold, and 4 or any other count gives
        // simple.
        switch (_cardCount)
        {
            case 1: _chestImage.sprite = _chestSimple; break;
            case 2: _chestImage.sprite = _chestSilver; break;
            case 3:
            case 5: _chestImage.sprite = _chestGold; break;
            default: _chestImage.sprite = _chestSimple; break;
        }
        _chestImage.enabled = true;
            
            
        _chestImage.DOFade(1, 0.3f).SetEase(Ease.Linear);

        // Starting at 20% size lets the elastic tween pop the chest to full size.
        _chestTransform.localScale = Vector3.one * 0.2f;

        var sequence = DOTween.Sequence();

        sequence.Append(_chestTransform.DOScale(Vector3.one, 0.7f).SetEase(Ease.InOutElastic));
        // The open sprite replaces the closed one after the growth and before the shake.
        sequence.AppendCallback(() =>
        {
            
            switch (_cardCount)
            {
                case 1: _chestImage.sprite = _chestSimpleOpen; break;
                case 2: _chestImage.sprite = _chestSilverOpen; break;
                case 3:
                case 5: _chestImage.sprite = _chestGoldOpen; break;
                default: _chestImage.sprite = _chestSimpleOpen; break;
            }
            
        });
            
        sequence.Append(_chestTransform.DOShakeScale(0.5f, new Vector3(0.7f, 1.3f, 0), 10, 90));
            
        // The first card appears only after the whole chest sequence finishes.
        sequence.OnComplete(PerformStep);
            
    }

    /// <summary>
    /// Clearing _queueItem makes later taps do nothing; the object deactivates once the backdrop
    /// fade ends.
    /// </summary>
    private void Close()
    {
        _queueItem = null;
        _chestImage.DOFade(0, 0.5f);
        _selfImage
            .DOFade(0, 0.5f)
            .OnComplete(() => gameObject.SetActive(false));
    }


    /// <summary>
    /// Marked as used because no shown code calls it.
    /// </summary>
    [UsedImplicitly]
    public void OnTap()
    {
        _queueItem?.ChestItem.Hide();
    }
}
