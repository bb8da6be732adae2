/*
 * Backs one row of an e-ticket list: its two toggle handlers pass the row index pos and the new
 * toggle state to the owning eticketslistref.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Net.Http;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class subeticketref : MonoBehaviour
{
    public TMP_Text infos;
    public Toggle canceled;
    public Toggle used;
    public Image bkg;
    public int pos;
    public eticketslistref etlr;

    public void oncanceledchanged()
    {
        etlr.onsubcanceledchanged(pos, canceled.isOn);
    }
    public void onusedchanged()
    {
        etlr.onsubusedchanged(pos, used.isOn);
    }

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
