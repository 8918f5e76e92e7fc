/*
 * Keeps a bindable list of active devices, a status line and a usage gauge out of three slots.
 * LoadAsync refills the list from the get-devices use case and rebuilds both. RemoveAsync calls
 * the remove use case and, on success, reloads through LoadAsync so that the status and gauge
 * follow the new list.
 */
using System.Collections.ObjectModel;
using JalbeRel.Application.Models;
using JalbeRel.Application.UseCases;

namespace JalbeRel.Desktop.ViewModels;

public sealed class DevicesViewModel : ViewModelBase
{
    private readonly GetDevicesUseCase _getDevicesUseCase;
    private readonly RemoveDeviceUseCase _removeDeviceUseCase;
    private string _status = "Загрузка...";

    public DevicesViewModel(GetDevicesUseCase getDevicesUseCase, RemoveDeviceUseCase removeDeviceUseCase)
    {
        _getDevicesUseCase = getDevicesUseCase;
        _removeDeviceUseCase = removeDeviceUseCase;
    }

    public ObservableCollection<DeviceSummary> Devices { get; } = new();
    public string Status { get => _status; private set => SetProperty(ref _status, value); }

    private int ActiveDevicesCount => Devices.Count(device => device.IsActive);

    /// <summary>
    /// Caps the count at 3 and scales it to a percent: 2 active gives 2/3*100 ≈ 66.7, and 5 active
    /// clamps to 3 and gives 100. Changes to the collection do not raise this property, so
    /// LoadAsync raises it by hand.
    /// </summary>
    public double UsagePercent => Math.Clamp(ActiveDevicesCount, 0, 3) / 3d * 100d;

    public async Task LoadAsync()
    {
        // Clearing before the fetch means a failed load leaves the list empty rather than stale.
        Devices.Clear();
        try
        {
            var devices = await _getDevicesUseCase.ExecuteAsync();
            var active = devices.Where(device => device.IsActive);
            foreach (var device in active)
            {
                Devices.Add(device);
            }

            Status = BuildUsageStatus();
        }
        catch
        {
            Status = "Не удалось загрузить устройства";
        }

        NotifyPropertyChanged(nameof(UsagePercent));
    }

    public async Task RemoveAsync(DeviceSummary? device)
    {
        if (device is null)
        {
            return;
        }

        try
        {
            // A false result leaves the list as it is and only success reloads. LoadAsync catches
            // its own errors, so the catch below covers the remove call.
            var removed = await _removeDeviceUseCase.ExecuteAsync(device.Id);
            if (!removed)
            {
                Status = "Не удалось удалить устройство.";
                return;
            }

            await LoadAsync();
        }
        catch (Exception)
        {
            Status = "Не удалось удалить устройство. Проверьте соединение и повторите попытку.";
        }
    }

    private string BuildUsageStatus()
    {
        var activeCount = ActiveDevicesCount;
        if (activeCount == 0)
        {
            return "Нет активных устройств";
        }

        return $"{activeCount} {GetDeviceWordForm(activeCount)} из 3";
    }

    private static string GetDeviceWordForm(int count)
    {
        // Picks the Russian plural form. Counts ending in 11–14 take the many-form whatever their
        // last digit, so 12 gets the same word as 5, while 21 gets the singular and 23 the form
        // for 2–4.
        var mod100 = count % 100;
        if (mod100 is >= 11 and <= 14)
        {
            return "устройств";
        }

        return (count % 10) switch
        {
            1 => "устройство",
            2 or 3 or 4 => "устройства",
            _ => "устройств"
        };
    }
}
