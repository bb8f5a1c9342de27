#!/bin/sh
# Coral setup: writes the registry values Coral's installer writes, pointing at the install folder build/Coral/.
# Mono keeps its own registry (HKLM in /etc/mono/registry, HKCU in ~/.mono/registry); run it as the user who runs Coral.
# It also maps www.google.com to this machine in /etc/hosts (see below).
# Usage: sh setup.sh [<Flex SDK folder or .zip> [<Java home>]]   (FlexChecker's "Flex Home" and "Java Home")
set -e
cd "$(dirname "$0")"
export CORAL_INSTALL="$PWD/build/Coral/" CORAL_FLEX_HOME="$1" CORAL_JAVA_HOME="$2"
mkdir -p "$CORAL_INSTALL"
csharp -e '
var env = new System.Func<string, string>(System.Environment.GetEnvironmentVariable);
var hklm = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Example Vendor\Coral\Coral");
hklm.SetValue("Install Path", env("CORAL_INSTALL"));
var hkcu = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Example Vendor\Coral\Coral");
hkcu.SetValue("Current Language", "en");
var flex = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\GarvaLio\Coral\Coral");
flex.SetValue("Install Path", env("CORAL_INSTALL"));
if (env("CORAL_FLEX_HOME") != "") flex.SetValue("Flex Home", env("CORAL_FLEX_HOME"));
if (env("CORAL_JAVA_HOME") != "") flex.SetValue("Java Home", env("CORAL_JAVA_HOME"));
// Further values an installer writes (other parts add theirs below this line):
hklm.Close(); hkcu.Close(); flex.Close();
'
echo "Registry set: Install Path = $CORAL_INSTALL"

# RegisterCoralPE's online check resolves www.google.com before it registers with the licence server (a stand-in
# on this machine): the name is answered by this machine, so the check passes and no request leaves it.
grep -q 'www.google.com' /etc/hosts || echo '127.0.0.1 www.google.com' | $([ "$(id -u)" = 0 ] || echo sudo) tee -a /etc/hosts >/dev/null
