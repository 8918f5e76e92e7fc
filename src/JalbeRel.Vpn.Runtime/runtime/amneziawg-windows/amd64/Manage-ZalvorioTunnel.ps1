<#
.SYNOPSIS
    Installs or removes the AmneziaWG tunnel service of this program. AmneziaWgRuntimeAdapter runs it
    elevated with Windows PowerShell from the bundled runtime folder.
.DESCRIPTION
    Connect: checks the config, removes the tunnel services this program owns, installs the tunnel
    service for the config with the client executable, sets it to manual start and waits for it to run.
    Disconnect: removes every tunnel service this program owns.
    A service is owned when its name is AmneziaWGTunnel$<config file name> and its command line ends in
    "/tunnelservice <config>" with a .conf directly in CommonApplicationData\JalbeRel\vpn, as
    AmneziaWgTunnelServiceProbe reads them. No other service is touched.
    Exit codes (AmneziaWgRuntimeAdapter.FormatManagementFailure): 0 done, 10 config check failed,
    20 removing a tunnel service failed, 30 installing the tunnel service failed, 40 setting manual start
    failed, 50 the service did not run in time.
#>
[CmdletBinding()]
param(
    [Parameter(Mandatory = $true)]
    [ValidateSet('Connect', 'Disconnect')]
    [string]$Action,

    [Parameter(Mandatory = $true)]
    [string]$ClientExecutable,

    [string]$ConfigPath
)

$ErrorActionPreference = 'Stop'
$ServicePrefix = 'AmneziaWGTunnel$'
$ConfigRoot = [System.IO.Path]::GetFullPath(
    (Join-Path ([Environment]::GetFolderPath('CommonApplicationData')) 'JalbeRel\vpn')).TrimEnd('\')

function Get-TunnelName([string]$Path) {
    [System.IO.Path]::GetFileNameWithoutExtension($Path)
}

# The rule of AmneziaWgTunnelServiceProbe.IsOwnedConfigPath.
function Test-OwnedConfigPath([string]$ServiceName, [string]$Path) {
    if ([string]::IsNullOrWhiteSpace($Path) -or -not [System.IO.Path]::IsPathRooted($Path)) {
        return $false
    }

    $full = [System.IO.Path]::GetFullPath($Path)
    return ([System.IO.Path]::GetExtension($full) -ieq '.conf') -and
        ([System.IO.Path]::GetDirectoryName($full) -ieq $ConfigRoot) -and
        ($ServiceName -ieq ($ServicePrefix + (Get-TunnelName $full)))
}

function Get-OwnedTunnelServices {
    Get-CimInstance -ClassName Win32_Service -Filter 'Name LIKE ''AmneziaWGTunnel$%''' | Where-Object {
        $_.PathName -match '/tunnelservice\s+(?:"(?<quoted>[^"]+)"|(?<plain>\S+))\s*$' -and
            (Test-OwnedConfigPath $_.Name $(if ($Matches['quoted']) { $Matches['quoted'] } else { $Matches['plain'] }))
    }
}

function Invoke-Client([string[]]$Arguments) {
    # The client is a GUI executable: Start-Process -Wait is what waits for it and gives its exit code.
    $process = Start-Process -FilePath $ClientExecutable -ArgumentList $Arguments -Wait -PassThru -WindowStyle Hidden
    return $process.ExitCode
}

function Wait-Until([scriptblock]$Condition, [int]$Seconds) {
    $deadline = (Get-Date).AddSeconds($Seconds)
    while ((Get-Date) -lt $deadline) {
        if (& $Condition) {
            return $true
        }

        Start-Sleep -Milliseconds 250
    }

    return [bool](& $Condition)
}

# Uninstalls each owned tunnel service and waits for it to be gone; false when one stays.
function Remove-OwnedTunnelServices {
    foreach ($service in @(Get-OwnedTunnelServices)) {
        $tunnelName = $service.Name.Substring($ServicePrefix.Length)
        $code = Invoke-Client @('/uninstalltunnelservice', $tunnelName)
        $name = $service.Name
        $gone = Wait-Until { -not (Get-Service -Name $name -ErrorAction SilentlyContinue) } 15
        if ($code -ne 0 -or -not $gone) {
            return $false
        }
    }

    return $true
}

try {
    if ($Action -eq 'Disconnect') {
        if (-not (Remove-OwnedTunnelServices)) {
            exit 20
        }

        exit 0
    }

    $serviceName = $ServicePrefix + (Get-TunnelName $ConfigPath)
    if (-not (Test-OwnedConfigPath $serviceName $ConfigPath) -or -not (Test-Path -LiteralPath $ConfigPath -PathType Leaf)) {
        exit 10
    }

    try {
        if (-not (Remove-OwnedTunnelServices)) {
            exit 20
        }
    }
    catch {
        exit 20
    }

    try {
        if ((Invoke-Client @('/installtunnelservice', ('"{0}"' -f $ConfigPath))) -ne 0 -or
            -not (Wait-Until { [bool](Get-Service -Name $serviceName -ErrorAction SilentlyContinue) } 15)) {
            exit 30
        }
    }
    catch {
        exit 30
    }

    try {
        Set-Service -Name $serviceName -StartupType Manual
    }
    catch {
        exit 40
    }

    $running = Wait-Until {
        $service = Get-Service -Name $serviceName -ErrorAction SilentlyContinue
        $service -and $service.Status -eq 'Running'
    } 20
    if (-not $running) {
        exit 50
    }

    exit 0
}
catch {
    # Run elevated, the script's output is not read: the exit code is its only report.
    if ($Action -eq 'Disconnect') {
        exit 20
    }

    exit 10
}
