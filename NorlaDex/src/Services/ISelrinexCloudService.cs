/*
 * Client for the cloud. It reads employees and groups, posts fingerprint and card enrolments, and
 * registers the device. OpenSocked and CloseSocked manage a connection. The two events deliver
 * verify commands, which the SendVerify methods answer using the command's id.
 */
using System;
using System.Collections.Generic;
using NorlaDex.Models;
using NorlaDex.Models.DTO;
using NorlaDex.Models.DTO.STOMP.server_cmd;

namespace NorlaDex.Services
{
    public interface ISelrinexCloudService
    {
        event EventHandler<VerifyEmployeeByRfidServerCommand> VerifyEmployeeByRfidServerAction;
        event EventHandler<VerifyEmployeeByFingerServerCommand> VerifyEmployeeByFingerAction;

        IList<Employee> GetEmployees();
        IList<EmployeeGroup> GetEmployeesGroups();
        void SendEnrollFingerprintRequests(IList<EmployeeFingerprint> employeeFingerprints);
        void SendEnrollCardRequests(IList<EmployeeCard> employeeCards);
        RegisterDeviceResponseDto RegisterDevice(RegisterDeviceRequestDto registerRequest);
        void OpenSocked();
        void CloseSocked();
        void SendVerifyEmployeeByRfid(bool result, byte[] captured, Guid cmdId);
        void SendVerifyEmployeeByFinger(bool result, Guid cmdId);
    }
}
