/*
 * Checks for and creates inbound allow rules in the Windows Firewall for three programs whose
 * executable paths come from TdlRegistry. The constructor reads the paths and, only when all three
 * are found, scans the firewall policy once and stores matching inbound rules in eighteen fields,
 * one per program, profile and protocol. IsAllRuleRegistered reads those fields. Register fills
 * the gaps: for each program and protocol it adds one new rule for every profile whose field is
 * empty and re-enables the rules already found. The fields are not reloaded after Register, so
 * seeing the new rules needs a new instance.
 */
using System;
using System.ServiceProcess;

namespace ShurikenSupportTool
{
    class FirewallRegister
    {
        /// <summary>
        /// Used only by the RegisterRule overload that creates a rule for a single profile.
        /// </summary>
        private enum NetworkType
        {
            Domain,
            Private,
            Public
        }
        /// <summary>
        /// Selects NET_FW_IP_PROTOCOL_TCP or NET_FW_IP_PROTOCOL_UDP when a rule is built.
        /// </summary>
        private enum ProtocolType
        {
            Tcp,
            Udp
        }
        /// <summary>
        /// Chooses which stored path, and which name, description and group, a new rule gets.
        /// </summary>
        private enum AppType
        {
            Tdl,
            TdlClient,
            H2h
        }
        /// <summary>
        /// Service name of the Windows Firewall service, read by IsFirewallServiceStarted.
        /// </summary>
        private static string WIN_FIREWALL_SERVICE = "MpsSvc";
        /// <summary>
        /// Null if TdlRegistry returned no path. If any of the three is null, the others stay
        /// exactly as returned and are not case-normalized.
        /// </summary>
        private string TdlApplicationPath;
        private string TdlClientApplicationPath;
        private string H2hApplicationPath;

        /// <summary>
        /// Each slot holds an existing inbound rule found by LoadFirewallRules, or null. A null
        /// slot means Register must cover that profile with a new rule. A rule whose Profiles has
        /// several bits set fills several slots with the same object.
        /// </summary>
        private NetFwTypeLib.INetFwRule TdlDomainTcpRule;
        private NetFwTypeLib.INetFwRule TdlDomainUdpRule;
        private NetFwTypeLib.INetFwRule TdlPrivateTcpRule;
        private NetFwTypeLib.INetFwRule TdlPrivateUdpRule;
        private NetFwTypeLib.INetFwRule TdlPublicTcpRule;
        private NetFwTypeLib.INetFwRule TdlPublicUdpRule;

        /// <summary>
        /// Same layout for the TdlClient path.
        /// </summary>
        private NetFwTypeLib.INetFwRule TdlClientDomainTcpRule;
        private NetFwTypeLib.INetFwRule TdlClientDomainUdpRule;
        private NetFwTypeLib.INetFwRule TdlClientPrivateTcpRule;
        private NetFwTypeLib.INetFwRule TdlClientPrivateUdpRule;
        private NetFwTypeLib.INetFwRule TdlClientPublicTcpRule;
        private NetFwTypeLib.INetFwRule TdlClientPublicUdpRule;

        /// <summary>
        /// Same layout for the H2h path.
        /// </summary>
        private NetFwTypeLib.INetFwRule H2hDomainTcpRule;
        private NetFwTypeLib.INetFwRule H2hDomainUdpRule;
        private NetFwTypeLib.INetFwRule H2hPrivateTcpRule;
        private NetFwTypeLib.INetFwRule H2hPrivateUdpRule;
        private NetFwTypeLib.INetFwRule H2hPublicTcpRule;
        private NetFwTypeLib.INetFwRule H2hPublicUdpRule;

        #region Constructor

        /// <summary>
        /// The paths are normalized and the rules loaded only when all three were found. One
        /// missing path leaves all eighteen slots null, so IsAllRuleRegistered is false and
        /// Register returns false.
        /// </summary>
        public FirewallRegister()
        {
            // 各アプリケーションのパスを取得
            TdlApplicationPath = TdlRegistry.GetTdlApplicationPath();
            TdlClientApplicationPath = TdlRegistry.GetTdlClientApplicationPath();
            H2hApplicationPath = TdlRegistry.GetH2hSharerApplicationPath();

            if (TdlApplicationPath != null && TdlClientApplicationPath != null && H2hApplicationPath != null)
            {
                // Upper-cases the first character and lower-cases the rest: c:\Program
                // Files\App\App.exe becomes C:\program files\app\app.exe. LoadFirewallRules
                // matches without regard to case anyway; this form is what new rules get as
                // ApplicationName.
                TdlApplicationPath = TdlApplicationPath.Substring(0, 1).ToUpper() + TdlApplicationPath.Substring(1).ToLower();
                TdlClientApplicationPath = TdlClientApplicationPath.Substring(0, 1).ToUpper() + TdlClientApplicationPath.Substring(1).ToLower();
                H2hApplicationPath = H2hApplicationPath.Substring(0, 1).ToUpper() + H2hApplicationPath.Substring(1).ToLower();

                // Firewallのルールを取得
                LoadFirewallRules();
            }
        }
        #endregion

        #region Public method

        /// <summary>
        /// ファイアーウォールサービスの起動状態の取得
        /// </summary>
        /// <returns></returns>
        public static bool IsFirewallServiceStarted()
        {
            bool isStarted = false;
            try
            {
                // Any status other than Running, StartPending included, counts as not started. An
                // exception while reading the status also leaves false.
                using (ServiceController sc = new ServiceController(WIN_FIREWALL_SERVICE))
                {
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        isStarted = true;
                    }
                }
            }
            catch{}

            return isStarted;
        }

        /// <summary>
        /// TDL関連のすべてのルールが登録されているかどうかのチェック
        /// </summary>
        /// <returns></returns>
        public bool IsAllRuleRegistered()
        {
            // All eighteen slots must hold an enabled Allow rule, and the checks stop at the first
            // slot that fails. Rules added by Register on this instance are not in the slots, so
            // the result stays false for those profiles until a new instance is built.
            if (!IsEnabledRule(TdlDomainTcpRule))
            {
                return false;
            }
            if (!IsEnabledRule(TdlDomainUdpRule))
            {
                return false;
            }
            if (!IsEnabledRule(TdlPrivateTcpRule))
            {
                return false;
            }
            if (!IsEnabledRule(TdlPrivateUdpRule))
            {
                return false;
            }
            if (!IsEnabledRule(TdlPublicTcpRule))
            {
                return false;
            }
            if (!IsEnabledRule(TdlPublicUdpRule))
            {
                return false;
            }

            if (!IsEnabledRule(TdlClientDomainTcpRule))
            {
                return false;
            }
            if (!IsEnabledRule(TdlClientDomainUdpRule))
            {
                return false;
            }
            if (!IsEnabledRule(TdlClientPrivateTcpRule))
            {
                return false;
            }
            if (!IsEnabledRule(TdlClientPrivateUdpRule))
            {
                return false;
            }
            if (!IsEnabledRule(TdlClientPublicTcpRule))
            {
                return false;
            }
            if (!IsEnabledRule(TdlClientPublicUdpRule))
            {
                return false;
            }

            if (!IsEnabledRule(H2hDomainTcpRule))
            {
                return false;
            }
            if (!IsEnabledRule(H2hDomainUdpRule))
            {
                return false;
            }
            if (!IsEnabledRule(H2hPrivateTcpRule))
            {
                return false;
            }
            if (!IsEnabledRule(H2hPrivateUdpRule))
            {
                return false;
            }
            if (!IsEnabledRule(H2hPublicTcpRule))
            {
                return false;
            }
            if (!IsEnabledRule(H2hPublicUdpRule))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ファイヤーウォールルールの登録
        /// </summary>
        /// <returns></returns>
        public bool Register()
        {
            // Tdl/TdlClient/H2hのパス情報が取れていなかったら
            if (TdlApplicationPath == null || TdlClientApplicationPath == null || H2hApplicationPath == null)
            {
                // Without all three paths there is no program to attach rules to, so no rule is
                // touched.
                return false;
            }

            // Tdl/H2hのexeファイルがなかったら
            if (!System.IO.File.Exists(TdlApplicationPath) || !System.IO.File.Exists(H2hApplicationPath))
            {
                // Only the Tdl and H2h executables must exist on disk; the TdlClient path only has
                // to be non-null.
                return false;
            }

            // TDLのTCPルール
            if (!RegisterTdlTcpRule())
            {
                // The steps run in a fixed order and stop at the first failure. Rules already
                // added or re-enabled by earlier steps stay in the firewall.
                return false;
            }

            // TDLのUDPルール
            if (!RegisterTdlUdpRule())
            {
                return false;
            }

            // TDLClientのTCPルール
            if (!RegisterTdlClientTcpRule())
            {
                return false;
            }

            // TDLClientのUDPルール
            if (!RegisterTdlClientUdpRule())
            {
                return false;
            }

            // H2hのTCPルール
            if (!RegisterH2hSharerTcpRule())
            {
                return false;
            }

            // H2hのUDPルール
            if (!RegisterH2hSharerUdpRule())
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Private method

        /// <summary>
        /// TDLのTCPルール登録
        /// </summary>
        /// <returns></returns>
        private bool RegisterTdlTcpRule()
        {
            // 個々の登録が必要かどうか
            bool isDomain = TdlDomainTcpRule == null;
            // Each empty slot becomes one profile of the single new rule, and each filled slot is
            // repaired instead. For example, with only the Public slot filled, RegisterRule adds
            // one rule for Domain and Private, and AllowRule re-enables the public one.
            bool isPrivate = TdlPrivateTcpRule == null;
            bool isPublic = TdlPublicTcpRule == null;

            // ルールの登録
            bool ret = RegisterRule(AppType.Tdl, ProtocolType.Tcp, isDomain, isPrivate, isPublic);

            // 既にルールが登録されていたら、ルールを有効化する
            if (!isDomain)
            {
                // Because &= is used rather than an early return, each found rule is still
                // repaired after a failed RegisterRule or AllowRule. A rule that fills several
                // slots is passed to AllowRule once per slot.
                ret &= AllowRule(ref TdlDomainTcpRule);
            }
            if (!isPrivate)
            {
                ret &= AllowRule(ref TdlPrivateTcpRule);
            }
            if (!isPublic)
            {
                ret &= AllowRule(ref TdlPublicTcpRule);
            }

            // False if the new rule could not be added or any found rule could not be repaired;
            // Register then skips all later programs and protocols.
            if (!ret)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// TDLのUDPルール登録
        /// </summary>
        /// <returns></returns>
        private bool RegisterTdlUdpRule()
        {
            // 個々の登録が必要かどうか
            bool isDomain = TdlDomainUdpRule == null;
            // Same steps as RegisterTdlTcpRule, using the Tdl UDP slots and ProtocolType.Udp.
            bool isPrivate = TdlPrivateUdpRule == null;
            bool isPublic = TdlPublicUdpRule == null;

            // ルールの登録
            bool ret = RegisterRule(AppType.Tdl, ProtocolType.Udp, isDomain, isPrivate, isPublic);

            // 既にルールが登録されていたら、ルールを有効化する
            if (!isDomain)
            {
                ret &= AllowRule(ref TdlDomainUdpRule);
            }
            if (!isPrivate)
            {
                ret &= AllowRule(ref TdlPrivateUdpRule);
            }
            if (!isPublic)
            {
                ret &= AllowRule(ref TdlPublicUdpRule);
            }

            if (!ret)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// TDLClientのTCPルール登録
        /// </summary>
        /// <returns></returns>
        private bool RegisterTdlClientTcpRule()
        {
            // 個々の登録が必要かどうか
            bool isDomain = TdlClientDomainTcpRule == null;
            // Same pattern for the TdlClient TCP slots; a new rule takes TdlClientApplicationPath,
            // whose file Register does not check.
            bool isPrivate = TdlClientPrivateTcpRule == null;
            bool isPublic = TdlClientPublicTcpRule == null;

            // ルールの登録
            bool ret = RegisterRule(AppType.TdlClient, ProtocolType.Tcp, isDomain, isPrivate, isPublic);

            // 既にルールが登録されていたら、ルールを有効化する
            if (!isDomain)
            {
                ret &= AllowRule(ref TdlClientDomainTcpRule);
            }
            if (!isPrivate)
            {
                ret &= AllowRule(ref TdlClientPrivateTcpRule);
            }
            if (!isPublic)
            {
                ret &= AllowRule(ref TdlClientPublicTcpRule);
            }

            if (!ret)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// TDLClientのUDPルール登録
        /// </summary>
        /// <returns></returns>
        private bool RegisterTdlClientUdpRule()
        {
            // 個々の登録が必要かどうか
            bool isDomain = TdlClientDomainUdpRule == null;
            // Same pattern for the TdlClient UDP slots.
            bool isPrivate = TdlClientPrivateUdpRule == null;
            bool isPublic = TdlClientPublicUdpRule == null;

            bool ret = RegisterRule(AppType.TdlClient, ProtocolType.Udp, isDomain, isPrivate, isPublic);

            if (!isDomain)
            {
                ret &= AllowRule(ref TdlClientDomainUdpRule);
            }
            if (!isPrivate)
            {
                ret &= AllowRule(ref TdlClientPrivateUdpRule);
            }
            if (!isPublic)
            {
                ret &= AllowRule(ref TdlClientPublicUdpRule);
            }

            if (!ret)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// H2hのTCPルール登録
        /// </summary>
        /// <returns></returns>
        private bool RegisterH2hSharerTcpRule()
        {
            // 個々の登録が必要かどうか
            bool isDomain = H2hDomainTcpRule == null;
            // Same pattern for the H2h TCP slots, with H2hApplicationPath as the rule's program.
            bool isPrivate = H2hPrivateTcpRule == null;
            bool isPublic = H2hPublicTcpRule == null;

            // ルールの登録
            bool ret = RegisterRule(AppType.H2h, ProtocolType.Tcp, isDomain, isPrivate, isPublic);

            // 既にルールが登録されていたら、ルールを有効化する
            if (!isDomain)
            {
                ret &= AllowRule(ref H2hDomainTcpRule);
            }
            if (!isPrivate)
            {
                ret &= AllowRule(ref H2hPrivateTcpRule);
            }
            if (!isPublic)
            {
                ret &= AllowRule(ref H2hPublicTcpRule);
            }

            if (!ret)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// H2hのUDPルール登録
        /// </summary>
        /// <returns></returns>
        private bool RegisterH2hSharerUdpRule()
        {
            // 個々の登録が必要かどうか
            bool isDomain = H2hDomainUdpRule == null;
            // Same pattern for the H2h UDP slots.
            bool isPrivate = H2hPrivateUdpRule == null;
            bool isPublic = H2hPublicUdpRule == null;

            // ルールの登録
            bool ret = RegisterRule(AppType.H2h, ProtocolType.Udp, isDomain, isPrivate, isPublic);

            // 既にルールが登録されていたら、ルールを有効化する
            if (!isDomain)
            {
                ret &= AllowRule(ref H2hDomainUdpRule);
            }
            if (!isPrivate)
            {
                ret &= AllowRule(ref H2hPrivateUdpRule);
            }
            if (!isPublic)
            {
                ret &= AllowRule(ref H2hPublicUdpRule);
            }

            if (!ret)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 登録されているファイヤーウォールルールの取得
        /// </summary>
        private void LoadFirewallRules()
        {
            // Reads the whole current policy once. Slots are filled as rules are found, so an
            // exception partway leaves the earlier slots set and the rest null.
            try
            {
                // ファイアーウォールのルールを取得
                NetFwTypeLib.INetFwPolicy2 fwPolicy2 = (NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

                // When several rules match the same program, protocol and profile, the last one
                // enumerated is kept, whether it is enabled or not.
                foreach (object obj in fwPolicy2.Rules)
                {
                    // Items that are not INetFwRule become null through as and are skipped instead
                    // of throwing.
                    NetFwTypeLib.INetFwRule rule = obj as NetFwTypeLib.INetFwRule;
                    // Paths are compared in full and without regard to case. A rule with a null
                    // ApplicationName matches none of the three, since all stored paths are
                    // non-null here.
                    if (rule != null && rule.Direction == NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN)
                    {
                        // TDL
                        if (string.Compare(TdlApplicationPath, rule.ApplicationName, true) == 0)
                        {
                            // Rules for any protocol other than TCP and UDP are skipped.
                            if (rule.Protocol == (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP)        // ProtocolがTCPのルールかどうか
                            {
                                // Profiles is a bit mask (Domain 1, Private 2, Public 4). A rule
                                // with Profiles 5 fills the Domain and Public slots but not
                                // Private, and an all-profiles rule fills all three.
                                int domain = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN);
                                int @public = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC);
                                int @private = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE);

                                if (domain > 0)
                                {
                                    TdlDomainTcpRule = rule;
                                }
                                if (@public > 0)
                                {
                                    TdlPublicTcpRule = rule;
                                }
                                if (@private > 0)
                                {
                                    TdlPrivateTcpRule = rule;
                                }
                            }
                            else if (rule.Protocol == (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP) // ProtocolがUDPのルールかどうか
                            {
                                // UDP rules fill the UDP slots with the same bit tests.
                                int domain = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN);
                                int @public = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC);
                                int @private = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE);

                                if (domain > 0)
                                {
                                    TdlDomainUdpRule = rule;
                                }
                                if (@public > 0)
                                {
                                    TdlPublicUdpRule = rule;
                                }
                                if (@private > 0)
                                {
                                    TdlPrivateUdpRule = rule;
                                }
                            }
                        }

                        // TDLClient
                        if (string.Compare(TdlClientApplicationPath, rule.ApplicationName, true) == 0)
                        {
                            // Tested on its own rather than as an else, so one rule whose path
                            // equals two stored paths fills slots for both programs.
                            if (rule.Protocol == (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP)        // ProtocolがTCPのルールかどうか
                            {
                                int domain = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN);
                                int @public = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC);
                                int @private = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE);

                                if (domain > 0)
                                {
                                    TdlClientDomainTcpRule = rule;
                                }
                                if (@public > 0)
                                {
                                    TdlClientPublicTcpRule = rule;
                                }
                                if (@private > 0)
                                {
                                    TdlClientPrivateTcpRule = rule;
                                }
                            }
                            else if (rule.Protocol == (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP) // ProtocolがUDPのルールかどうか
                            {
                                int domain = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN);
                                int @public = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC);
                                int @private = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE);

                                if (domain > 0)
                                {
                                    TdlClientDomainUdpRule = rule;
                                }
                                if (@public > 0)
                                {
                                    TdlClientPublicUdpRule = rule;
                                }
                                if (@private > 0)
                                {
                                    TdlClientPrivateUdpRule = rule;
                                }
                            }
                        }

                        // H2h
                        if (string.Compare(H2hApplicationPath, rule.ApplicationName, true) == 0)
                        {
                            // Same protocol and profile mapping for the H2h path.
                            if (rule.Protocol == (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP)        // ProtocolがTCPのルールかどうか
                            {
                                int domain = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN);
                                int @public = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC);
                                int @private = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE);

                                if (domain > 0)
                                {
                                    H2hDomainTcpRule = rule;
                                }
                                if (@public > 0)
                                {
                                    H2hPublicTcpRule = rule;
                                }
                                if (@private > 0)
                                {
                                    H2hPrivateTcpRule = rule;
                                }
                            }
                            else if (rule.Protocol == (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP) // ProtocolがUDPのルールかどうか
                            {
                                int domain = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN);
                                int @public = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC);
                                int @private = (rule.Profiles & (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE);

                                if (domain > 0)
                                {
                                    H2hDomainUdpRule = rule;
                                }
                                if (@public > 0)
                                {
                                    H2hPublicUdpRule = rule;
                                }
                                if (@private > 0)
                                {
                                    H2hPrivateUdpRule = rule;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// ルールの登録
        /// </summary>
        /// <param name="app"></param>
        /// <param name="protocol"></param>
        /// <param name="isRegisterDomain"></param>
        /// <param name="isRegisterPrivate"></param>
        /// <param name="isRegisterPublic"></param>
        /// <returns></returns>
        private bool RegisterRule(AppType app, ProtocolType protocol, bool isRegisterDomain, bool isRegisterPrivate, bool isRegisterPublic)
        {
            // Adds at most one rule per call, covering every requested profile at once. Returns
            // false if any COM call throws.
            bool ret = true;
            if (!isRegisterDomain && !isRegisterPrivate && !isRegisterPublic)   // 3つとも登録を行わなくてもいいときはreturn
            {
                return ret;
            }

            try
            {
                // ファイアウォールルールのオブジェクトを作成
                NetFwTypeLib.INetFwRule fwRule = (NetFwTypeLib.INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));

                // These settings are the same for every new rule; IsEnabledRule later checks only
                // Enabled and Action.
                fwRule.Action = NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                fwRule.Direction = NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                fwRule.Enabled = true;
                fwRule.InterfaceTypes = "All";
                fwRule.EdgeTraversal = true;

                // アプリケーションに応じて設定
                switch (app)
                {
                    // Name, Description and Grouping use the same fixed text for each program, so
                    // a program's TCP and UDP rules share one name.
                    case AppType.Tdl:
                        fwRule.Description = "Contoso Display Connect";
                        fwRule.Name = "Contoso Display Connect";
                        fwRule.Grouping = "Contoso Display Connect";
                        fwRule.ApplicationName = TdlApplicationPath;
                        break;
                    case AppType.TdlClient:
                        fwRule.Description = "Contoso Display Connect Client";
                        fwRule.Name = "Contoso Display Connect Client";
                        fwRule.Grouping = "Contoso Display Connect Client";
                        fwRule.ApplicationName = TdlClientApplicationPath;
                        break;
                    case AppType.H2h:
                        fwRule.Description = "Contoso H2H Sharer";
                        fwRule.Name = "Contoso H2H Sharer";
                        fwRule.Grouping = "Contoso H2H Sharer";
                        fwRule.ApplicationName = H2hApplicationPath;
                        break;
                }

                // The flags combine into a bit mask: Domain and Public give 1 | 4 = 5, and all
                // three give 7.
                int profiles = 0;
                if (isRegisterDomain)
                {
                    profiles |= (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN;
                }
                if (isRegisterPrivate)
                {
                    profiles |= (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE;
                }
                if (isRegisterPublic)
                {
                    profiles |= (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC;
                }
                fwRule.Profiles = profiles;

                switch (protocol)
                {
                    case ProtocolType.Tcp:
                        fwRule.Protocol = (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
                        break;
                    case ProtocolType.Udp:
                        fwRule.Protocol = (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
                        break;
                    // Reached only for a ProtocolType value other than Tcp or Udp.
                    default:
                        fwRule.Protocol = (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY;
                        break;
                }

                // ファイヤーウォールにルールを登録
                NetFwTypeLib.INetFwPolicy2 fwPolicy2 = (NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                // A fresh policy object is used for the add. Any failure, for example running
                // without administrator rights, throws into the catch and the method returns
                // false.
                fwPolicy2.Rules.Add(fwRule);
            }
            catch
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Builds the same kind of rule as the other overload, but for exactly one profile given as
        /// a NetworkType, so covering three profiles this way takes three rules.
        /// </summary>
        private bool RegisterRule(AppType app, NetworkType network, ProtocolType protocol)
        {
            bool ret = true;

            try
            {
                // ファイアウォールルールのオブジェクトを作成
                NetFwTypeLib.INetFwRule fwRule = (NetFwTypeLib.INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));

                fwRule.Action = NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                fwRule.Direction = NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                fwRule.Enabled = true;
                fwRule.InterfaceTypes = "All";
                fwRule.EdgeTraversal = true;

                // アプリケーションに応じて設定
                switch (app)
                {
                    case AppType.Tdl:
                        fwRule.Description = "Contoso Display Connect";
                        fwRule.Name = "Contoso Display Connect";
                        fwRule.Grouping = "Contoso Display Connect";
                        fwRule.ApplicationName = TdlApplicationPath;
                        break;
                    case AppType.TdlClient:
                        fwRule.Description = "Contoso Display Connect Client";
                        fwRule.Name = "Contoso Display Connect Client";
                        fwRule.Grouping = "Contoso Display Connect Client";
                        fwRule.ApplicationName = TdlClientApplicationPath;
                        break;
                    case AppType.H2h:
                        fwRule.Description = "Contoso H2H Sharer";
                        fwRule.Name = "Contoso H2H Sharer";
                        fwRule.Grouping = "Contoso H2H Sharer";
                        fwRule.ApplicationName = H2hApplicationPath;
                        break;
                }

                // ネットワークに応じて設定
                switch (network)
                {
                    case NetworkType.Private:
                        fwRule.Profiles = (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE;
                        break;
                    case NetworkType.Public:
                        fwRule.Profiles = (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC;
                        break;
                    case NetworkType.Domain:
                        fwRule.Profiles = (int)NetFwTypeLib.NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN;
                        break;
                    default:
                        fwRule.Profiles = int.MaxValue; // Any
                        break;
                }

                // プロトコルに応じて設定
                switch (protocol)
                {
                    case ProtocolType.Tcp:
                        fwRule.Protocol = (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
                        break;
                    case ProtocolType.Udp:
                        fwRule.Protocol = (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
                        break;
                    default:
                        fwRule.Protocol = (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY;
                        break;
                }

                // ファイヤーウォールにルールを登録
                NetFwTypeLib.INetFwPolicy2 fwPolicy2 = (NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                fwPolicy2.Rules.Add(fwRule);
            }
            catch
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Repairs a rule already in the policy by switching Block to Allow and turning Enabled on.
        /// The object came from the policy's Rules collection, so the change applies to the
        /// registered rule. Each property is written only when it differs. Returns false if the
        /// rule is null or a property access throws.
        /// </summary>
        private bool AllowRule(ref NetFwTypeLib.INetFwRule rule)
        {
            bool ret = true;
            try
            {
                if (rule.Action == NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_BLOCK)
                {
                    rule.Action = NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                }
                if (!rule.Enabled)
                {
                    rule.Enabled = true;
                }
            }
            catch
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// A slot passes only when it holds a rule that is both enabled and set to Allow. Null, a
        /// Block rule, a disabled rule or a COM error all give false.
        /// </summary>
        private bool IsEnabledRule(NetFwTypeLib.INetFwRule rule)
        {
            try
            {
                if (rule != null && rule.Enabled && rule.Action == NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_ALLOW)
                {
                    return true;
                }
            }
            catch { }

            return false;
        }
        #endregion
    }
}
