/*
 * Opens the local Windows Firewall for traffic from the address passed as ciuIpAddress and for the
 * services it uses. Config must run first: it checks elevation and creates the COM policy and
 * manager objects that the private helpers read from fields. It then authorizes one executable in
 * the current profile and allows all inbound UDP from the given address. It also opens inbound
 * DHCP, FTP and NFS ports for any sender. Every helper deletes an entry of the same name or path
 * before adding one, so repeated runs replace entries rather than pile them up.
 */
using System;
using System.Security.Principal;
using Sellelor.Interfaces;
using NetFwTypeLib;

namespace Sellelor
{
    public class WindowsFirewallConfigurator : IFirewallConfigurator
    {
        /// <summary>
        /// Both fields are set only in Config, and the private helpers use them without checks, so
        /// the helpers must not run before Config.
        /// </summary>
        private INetFwPolicy2 firewallPolicy;
        private INetFwMgr mgr;
        
        private static bool IsAdministrator => (new WindowsPrincipal(WindowsIdentity.GetCurrent()))
            .IsInRole(WindowsBuiltInRole.Administrator);
        
        public void Config(string ciuIpAddress)
        {
            if (!IsAdministrator) 
            {
                throw new Exception("Firewall rules can only be created as Administrator!");
            }
            // Both objects are created from their COM ProgIDs: the policy object holds the rules,
            // and the manager holds the authorized applications.
            firewallPolicy = (INetFwPolicy2) Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            mgr = (INetFwMgr) Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
            
            AddAuthorizedApplication("Keysight CIU Services", @"C:\Program Files\Keysight\CIUServices\Keysight.IINA.Services.CIUServices.exe");

            OpenUdpFromIpAddress("Keysight CIU Allow TFTP", "Allows all UDP traffic from CIU for TFTP", ciuIpAddress);

            // These rules restrict only protocol and local ports and set no remote address, so
            // they accept traffic from any sender. "21,20" and "111,2049" are comma-separated port
            // lists.
            CreateInboundRule("Keysight CIU Allow DHCP", "Allows DHCP server", "67", NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP);

            CreateInboundRule("Keysight CIU Allow FTP", "Allows FTP server", "21,20", NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP);

            CreateInboundRule("Keysight CIU Allow NFS TCP", "Allows NFS server TCP", "111,2049", NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP);
        }

        private void OpenUdpFromIpAddress(string name, string description, string ciuIpAddress)
        {
            //manually remove because maybe hard to remove firewall rules (in case of previous crash, invalid path etc)
            firewallPolicy.Rules.Remove(name);
            var rule = (INetFwRule) Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
            
            rule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            rule.Description = description;
            rule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
            //https://msdn.microsoft.com/en-us/library/windows/desktop/aa394190(v=vs.85).aspx
            rule.Protocol = (int) NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
            rule.Enabled = true;
            rule.Name = name;
            // No ports are set, so this rule allows every inbound UDP port, but only from the one
            // remote address passed in.
            rule.RemoteAddresses = ciuIpAddress;
          
            firewallPolicy.Rules.Add(rule);
        }
        
        private void AddAuthorizedApplication(string name, string path)
        {
            //manually remove because maybe hard to remove firewall rules (in case of previous crash, invalid path etc)
            mgr.LocalPolicy.GetProfileByType(NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_CURRENT)
                .AuthorizedApplications.Remove(path);
            // Removal and addition both target the current profile, and the entry is keyed by
            // path, so a second call replaces the earlier entry for that path.
            var app = (INetFwAuthorizedApplication) Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication"));

            app.Name = name;
            app.ProcessImageFileName = path;
            
            mgr.LocalPolicy.GetProfileByType(NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_CURRENT).
                AuthorizedApplications.Add(app);
        }

        private void CreateInboundRule(string name, string description, string ports, NET_FW_IP_PROTOCOL_ protocol)
        {
            //manually remove because maybe hard to remove firewall rules (in case of previous crash, invalid path etc)
            firewallPolicy.Rules.Remove(name);
            var rule = (INetFwRule) Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
            
            rule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            rule.Description = description;
            rule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
            //https://msdn.microsoft.com/en-us/library/windows/desktop/aa394190(v=vs.85).aspx
            rule.Protocol = (int) protocol;
            rule.Enabled = true;
            rule.Name = name;
            // Protocol is assigned before LocalPorts because the firewall API accepts port lists
            // only on TCP or UDP rules.
            rule.LocalPorts = ports;
            
            firewallPolicy.Rules.Add(rule);
        }
    }
}
