using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Net.Http;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

/// <summary>
/// One task row; the dropdown index is passed as the new status, so option order must match what
/// maintasks expects.
/// </summary>
public class taskref : MonoBehaviour
{
    public TMP_Text title;
    public TMP_Text desc;
    public TMP_Dropdown status;
    public TMP_Text infos;
    public Image bkg;
    public maintasks mt;
    public int taskid;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void onstatuschange()
    {
        mt.onstatuschange(taskid, status.value);
    }
    
    public void oneditbutton()
    {
        mt.onedittask(taskid);
    }
}
