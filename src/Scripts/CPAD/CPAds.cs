/*
 * Shows a clickable banner ad at the bottom of the screen, fed by a remote config. Static Init
 * builds one persistent overlay canvas and requests the config; the callback only stores the
 * reply, and Update parses it on a later frame, starting one image download per ad. _SetBannerShow
 * keeps a pending show in needShowBanner while the config or a loaded banner image is missing, and
 * Update retries that show every two seconds.
 */
using UnityEngine;


using System.Collections.Generic;

using UnityEngine.UI;

using UnityEngine.EventSystems;



namespace CPAD
{
  public class CPAds : MonoBehaviour

  {
    
static CPAds Instance;
  
static string appId;

static string vendorID;

ADBannerType bannerType;

GameObject goBanner;

Image imgBanner;

bool hasInitAdsOK;

bool hasInitBanner;

bool hasShowBanner;

bool needShowBanner;

float tickDelta;

AdsData currBannerData;
  
List<AdsData> listAdsData=new List<AdsData>();

string getedCfg;
  
  /// <summary>
  /// Only the first call has effect; later calls return without changing appId, vendorID or the
  /// banner type.
  /// </summary>
  public static void Init(string _appId,string _vendorID,ADBannerType bannerType)
  {
    if(Instance!=null)
    {
      return;
    }
    appId=_appId;
    vendorID=_vendorID;
    GameObject go=new GameObject("CPAds");
    GameObject.DontDestroyOnLoad(go);
    Instance=go.AddComponent<CPAds>();
    Instance.Init(bannerType);
  }

  void Init(ADBannerType bannerType)
  {
    this.bannerType=bannerType;
    gameObject.AddComponent<EventSystem>();
    Canvas canvas=gameObject.AddComponent<Canvas>();
    canvas.renderMode=RenderMode.ScreenSpaceOverlay;
    gameObject.AddComponent<GraphicRaycaster>();
    CanvasScaler canvasScaler=gameObject.AddComponent<CanvasScaler>();
    canvasScaler.uiScaleMode=CanvasScaler.ScaleMode.ScaleWithScreenSize;
    canvasScaler.referenceResolution=new Vector2(1080,1920);
    canvasScaler.screenMatchMode=CanvasScaler.ScreenMatchMode.Expand;
    RectTransform r=gameObject.GetComponent<RectTransform>();
    r.localPosition=Vector3.zero;
    r.localScale=Vector3.one;
    r.anchorMin=Vector2.zero;
    r.anchorMax=Vector2.one;
    r.sizeDelta=Vector2.zero;
    r.anchoredPosition3D=Vector3.zero;
    HttpUtil.DoGetRequest("http://ads.example/labs/cp_game/advertising.php?type=get_cfg&appid="+appId+"&devices="+vendorID,OnGetCfgData,1,10000);
  }

  void OnGetCfgData(string ret,int flag)
  {
    hasInitAdsOK=true;
    // Parsing is left to Update. If ret is null, nothing is parsed and the ad list stays empty,
    // although hasInitAdsOK is still set.
    getedCfg=ret;

  }

  /// <summary>
  /// Records are '#'-separated and their fields '&amp;'-separated, as
  /// id&amp;type&amp;imgUrl&amp;linkUrl. A record with fewer than four fields, or with a
  /// non-numeric id or type, throws; because getedCfg is cleared first, the string is not parsed
  /// again.
  /// </summary>
  void ParseCfgData()
  {
    string[] strs=getedCfg.Split('#');
    getedCfg=null;
    for(int i=0;i<strs.Length;i++)
    {
      string[] fields=strs[i].Split('&');
      AdsData d=new AdsData(int.Parse(fields[0]),(ADsType)(int.Parse(fields[1])),fields[2],fields[3]);
      listAdsData.Add(d);
      StartCoroutine(d.Req());
    }
  }

  /// <summary>
  /// Returns the first entry of the requested type whose image has loaded, or null before the
  /// config reply arrives.
  /// </summary>
  AdsData GetReqOkAdsData(ADsType type)
  {
    if(!hasInitAdsOK)
    {
      return null;
    }
    for(int i=0;i<listAdsData.Count;i++)
    {
      if(listAdsData[i].adsType==type && listAdsData[i].isReqOk)
      {
        return listAdsData[i];
      }
    }
    return null;
  }

  
  void InitBanner()
  {
    if(!hasInitAdsOK)
    {
      return;
    }
    if(hasInitBanner)
    {
      return;
    }
    hasInitBanner=true;
    
  goBanner=new GameObject("Banner");
  goBanner.transform.SetParent(transform);
  imgBanner=goBanner.AddComponent<Image>();
  RectTransform rt=goBanner.GetComponent<RectTransform>();
  rt.localPosition=Vector3.zero;
  rt.localScale=Vector3.one;
  rt.anchorMin=new Vector2(0.5f,0);
  rt.anchorMax=new Vector2(0.5f,0);
  rt.sizeDelta=new Vector2(1080,210);
  // With the default centre pivot, raising a 210-high rect by 105 puts its bottom edge on the
  // bottom edge of the screen.
  rt.anchoredPosition3D=new Vector3(0,105,0);
   Button btn=goBanner.AddComponent<Button>();
   btn.onClick.AddListener(OnClickBanner);
   goBanner.SetActive(false);

  }

  void OnClickBanner()
  {
    Application.OpenURL(currBannerData.linkUrl);
    SetBannerShow(false);
  }

  /// <summary>
  /// Requires Init to have run, because Instance is null before it.
  /// </summary>
  public static void SetBannerShow(bool show)
  {
    Instance._SetBannerShow(show);
  }

  /// <summary>
  /// A show requested before the config arrives, or while no banner image has loaded, leaves
  /// needShowBanner set for Update to retry; a hide always cancels a pending show. Example:
  /// show=true at startup, InitBanner returns early, hasInitBanner stays false, so needShowBanner
  /// becomes true.
  /// </summary>
  public void _SetBannerShow(bool show)
  {
    if(!show)
    {
      needShowBanner=false;
    }
    if(show==hasShowBanner)
    {
      return;
    }
    if(show)
    {
      InitBanner();
    }
    if(!hasInitBanner)
    {
      needShowBanner=show;
      return;
    }
    if(show)
    {
      AdsData ads=GetReqOkAdsData(ADsType.Banner);
      if(ads!=null)
      {
        hasShowBanner=true;
        needShowBanner=false;
        currBannerData=ads;
     
        imgBanner.sprite=ads.sprite;
        goBanner.SetActive(true);
      }
      else
      {

        needShowBanner=true;

      }
    }
    else
    {
      goBanner.SetActive(false);
      hasShowBanner=false;
    }


  }
  
  void Update()
  {
    tickDelta-=Time.deltaTime;
    if(tickDelta<=0)
    {
      // tickDelta starts at 0, so the first frame checks at once.
      tickDelta=2;
     if(needShowBanner)
          {
       SetBannerShow(true);
          }
    }
    if(getedCfg!=null)
    {
      ParseCfgData();
    }
    

  }

  


  }

}
