/*
 * Wraps ComputerMessage.GetMacByIpConfig so that any exception is logged and turned into a null
 * return, which callers must check for.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Net.NetworkInformation;

namespace WelriVan.Infrastructure.Services.MD5
{
    public class GetMac
    {
 

 
 
        public static  List<string> GetMacList()
        {

            try
            {
                var list =  ComputerMessage.GetMacByIpConfig();
                return list;
            }
            catch (Exception e)
            {
                LogerHelper.Error("获取本机所有合法MAC" + e.Message);
              return null;
            }
              }

  

     
    }

}
