/*
 * Shows the top-50 council players list. On enable it fetches again when nothing is loaded or the
 * one-hour wait has passed; otherwise it only hides the spinner. A failed or unsuccessful reply
 * retries Redraw after five seconds. A good reply rebuilds the rows under the template's parent
 * and sets the next refresh an hour ahead.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ConcilTopView : MonoBehaviour
{
    [SerializeField] private ConcilTopViewItem _template;
    [SerializeField] private RectTransform _spinner;
    private List<GameObject> _list;
    private ServerResponseTop.Player[] _dataPlayers;

    /// <summary>
    /// Local time after which OnEnable fetches again.
    /// </summary>
    private DateTime _updateAfter = default(DateTime);

    private void OnEnable()
    {
        if (_list == null || DateTime.Now > _updateAfter)
        {
            Redraw();
        }
        else
        {
            _spinner.gameObject.SetActive(false);
        }
    }

    private void Redraw()
    {
        Clear();
        _spinner.gameObject.SetActive(true);
        _spinner.Spin(1, 2);
        ServerApi.CouncilTop50(ServerOnComplete);
    }

    private void ServerOnComplete(ServerResponseTop response)
    {
        if (response == null || !response.success)
        {
            // Invoke calls Redraw by name after 5 seconds. The rows were already cleared and the
            // spinner keeps spinning until then.
            Invoke("Redraw", 5f);
            return;
        }

        _dataPlayers = response.data.players;
        Fill();

        _spinner.DOKill(false);
        _spinner.gameObject.SetActive(false);
        _updateAfter = DateTime.Now.AddHours(1);
    }

    private void Clear()
    {
        if (_list == null)
        {
            return;
        }

        for (int i = 0; i < _list.Count; i++)
        {
            Destroy(_list[i]);
        }

        _list.Clear();
    }

    private void Fill()
    {
        if (_list != null && _list.Count > 0)
        {
            Clear();
        }

        // Ranks are index + 1, in the order the server returned.
        _list = new List<GameObject>(_dataPlayers.Length);
        Transform templateParent = _template.transform.parent;

        for (int i = 0; i < _dataPlayers.Length; i++)
        {
            var data = _dataPlayers[i];
            GameObject row = Instantiate(_template.gameObject);
            row.GetComponent<ConcilTopViewItem>().Init(data, i + 1);
            Transform tr = row.transform;
            tr.SetParent(templateParent);
            tr.localScale = Vector3.one;
            tr.SetAsLastSibling();
            row.SetActive(true);
            _list.Add(row);
        }
    }
}
