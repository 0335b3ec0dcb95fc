/*
 * Queues commands and runs each once on the next Update, then drops it; commands added while
 * others execute wait for the following Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class CmdManager : Singleton<CmdManager>
{
    private List<BaseCmd> listCmd = new List<BaseCmd>();
    private List<BaseCmd> listNextFrameCmd = new List<BaseCmd>();

    public void Update(float delta)
    {
        if (listNextFrameCmd.Count == 0)
        {
            return;
        }

        // Moving the queue out first lets Execute call AddCmd without changing the list being
        // iterated.
        listCmd.AddRange(listNextFrameCmd);
        listNextFrameCmd.Clear();

        for (int i = 0; i < listCmd.Count; ++i)
        {
            listCmd[i].Execute(delta);
        }

        listCmd.Clear();
    }

    public void AddCmd(BaseCmd cmd)
    {
        listNextFrameCmd.Add(cmd);
    }

}
