/*
 * Keeps every SoundBuffer by name and limits how many loaded clips stay cached. Buffers are
 * created on first lookup and are never removed from the list. CheckAndUnloadBufferClip frees at
 * most one clip per call: the unreferenced one released longest ago.
 */
using System.Collections.Generic;



using UnityEngine;



namespace UniSound

{



public static class SoundBank

{

    static List<SoundBuffer> listSoundBuffer=new List<SoundBuffer>();



    /// <summary>
    /// Searches linearly by name. On a miss it returns null when needNew is false; otherwise it
    /// adds an MP3-type buffer without loading its clip.
    /// </summary>
    internal static SoundBuffer GetSoundBuffer(string soundName,bool needNew=true)

    {

        for(int i=0;i<listSoundBuffer.Count;i++)

        {

            if(listSoundBuffer[i].soundName==soundName)

            {

                return listSoundBuffer[i];

            }

        }

        if(!needNew)

        {

            return null;

        }

        SoundBuffer newBuffer=new SoundBuffer(soundName,SoundSourceType.MP3);

        listSoundBuffer.Add(newBuffer);

        return newBuffer;

    }



    public static void CheckAndUnloadBufferClip()

    {

        int loadedClipNum=GetCachedClipNum(false);

        // The count skips immortal buffers, so the limit applies only to buffers that can be
        // evicted.
        if(loadedClipNum>SoundConst.MAX_CACHE_CLIP_NUM)

        {

            int unloadIndex=-1;

            float minTime=float.MaxValue;

            for(int i=0;i<listSoundBuffer.Count;i++)

            {

                if(listSoundBuffer[i].immortal)

                {

                    continue;

                }

                // A buffer never passed to DecRef has lastDecRefTime 0, so it wins; ties go to the
                // earlier index.
                if(listSoundBuffer[i].refCount<=0 && listSoundBuffer[i].isLoadedRight && listSoundBuffer[i].lastDecRefTime<minTime)

                {

                    unloadIndex=i;

                    minTime=listSoundBuffer[i].lastDecRefTime;

                }

            }

            if(unloadIndex!=-1)

            {

                listSoundBuffer[unloadIndex].UnloadClip();

            }

        }

    }



    public static int GetCachedClipNum(bool containsImmortal)

    {

        int num=0;

        for(int i=0;i<listSoundBuffer.Count;i++)

        {

            if(listSoundBuffer[i].isLoadedRight)

            {

                if(containsImmortal || !listSoundBuffer[i].immortal)

                {

                    num++;

                }

            }

        }

        return num;

    }

}



}
