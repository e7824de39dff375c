// Stand-in for the host program's ruleset interface iRRX.iRSnet, which ships with the host and
// can't be had here. It holds only the members the host calls and RulesetBase implements.
using System;

namespace iRRX
{
    public interface iRSnet
    {
        object Get(string strName);
        void Set(string strName, object oValue);
        int ShowRuleset();
        event EventHandler CallBackEvent;
    }
}
