/*
 * Holds one ad entry from the ad config and loads its image. Req downloads imgUrl once, turns the
 * texture into a sprite and records the outcome in flags that CPAds reads when it picks a banner
 * to display.
 */
using UnityEngine;

using System.Collections;

using System.Collections.Generic;



namespace CPAD

{

public class AdsData

{
    
public int id;
  
public ADsType adsType;
  
public string imgUrl;
 
public string linkUrl;
 
public bool hasReq;
 
public bool isReqOk;
 
public bool isReqEnd;
 
public Sprite sprite;
  
public AdsData(int id,ADsType adsType,string imgUrl,string linkUrl)
  {
    this.id=id;
    this.adsType=adsType;
    this.imgUrl=imgUrl;
    this.linkUrl=linkUrl;
  }
  
  public IEnumerator Req()
  {
    if(hasReq)
    {
      yield break;
    }
    hasReq=true;
    WWW www=new WWW(imgUrl);
    yield return www;
    // isReqEnd is set on success and on failure alike; only isReqOk marks a usable sprite.
    isReqEnd=true;
    if(string.IsNullOrEmpty(www.error))
    {
    Texture2D texture= www.texture;
    sprite=Sprite.Create(texture,new Rect(0,0,texture.width,texture.height),new Vector2(0.5f,0.5f));
    isReqOk=true;
    }
    else {
      Debug.LogError("id="+id+": "+www.error);
    }
    www.Dispose();
  }
  

}

}
