/*
 * The cloud access the program uses: sign-in and token refresh; employee, group and full-data
 * downloads; enrolment upload; and device registration. It also raises two events for verify
 * commands from the server, which are answered through SendServerCmdResponse. Open and Release
 * come as a pair.
 */
using System;
using System.Collections.Generic;
using NorlaDex.Models;
using NorlaDex.Models.DTO;
using NorlaDex.Models.DTO.STOMP.server_cmd;

namespace NorlaDex.Repositories
{
    public interface ISelrinexCloudRepository
    {
        event EventHandler<VerifyEmployeeByRfidServerCommand> VerifyEmployeeByRfidServerCommandReceived;
        event EventHandler<VerifyEmployeeByFingerServerCommand> VerifyEmployeeByFingerCommandReceived;

        AuthData GetAuthData(string login, string password);
        AuthData RefreshToken(string refreshToken);
        IList<EmployeeDto> GetEmployees();
        CloudData GetCloudData();
        IList<EmployeeGroupDto> GetEmployeesGroups();
        void SendEnrollRequests(EnrollRequestsDto enrollRequests);
        RegisterDeviceResponseDto RegisterDevice(RegisterDeviceRequestDto registerRequest);
        void Open();
        void Release();
        void SendServerCmdResponse(ServerCommandResponse response);
    }
}
