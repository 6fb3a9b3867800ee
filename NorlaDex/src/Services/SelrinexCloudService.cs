/*
 * Turns data from a cloud repository into the app's employee and group models, and turns the app's
 * fingerprints and cards into enroll requests sent back to it. GetEmployees reads one cloud
 * snapshot and joins each active employee with the fingerprints and RFID cards that carry its id.
 * Verification commands arrive as repository events and are raised again from this service. The
 * app answers them through the Send methods, which reply through the repository with the command's
 * id. Opening and closing the socket, and device registration, are passed straight to the
 * repository.
 */
using BiometricScanners;
using CardReaders;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using NorlaDex.Models;
using NorlaDex.Models.DTO;
using NorlaDex.Models.DTO.STOMP.server_cmd;
using NorlaDex.Repositories;

namespace NorlaDex.Services
{
    public class SelrinexCloudService : ISelrinexCloudService
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private ISelrinexCloudRepository _selrinexCloudRepository;

        public SelrinexCloudService(ISelrinexCloudRepository selrinexCloudRepository)
        {
            _selrinexCloudRepository = selrinexCloudRepository;
            // Repository events are forwarded through this service, so subscribers only depend on
            // ISelrinexCloudService. The handlers are never detached, so the repository holds a
            // reference to this service for its lifetime.
            _selrinexCloudRepository.VerifyEmployeeByRfidServerCommandReceived += verifyEmployeeByRfidServerCmd;
            _selrinexCloudRepository.VerifyEmployeeByFingerCommandReceived += VerifyEmployeeByFingerCmd;
        }

        public event EventHandler<VerifyEmployeeByRfidServerCommand> VerifyEmployeeByRfidServerAction;
        public event EventHandler<VerifyEmployeeByFingerServerCommand> VerifyEmployeeByFingerAction;

        public IList<Employee> GetEmployees()
        {
            try
            {
                // The data is fetched once, so employees, fingerprints and cards all come from the
                // same snapshot. For each employee, the full fingerprint and card lists are
                // filtered again.
                var cloud_data = _selrinexCloudRepository.GetCloudData();
                // Fired employees are dropped, and their fingerprints and cards go with them,
                // since those are only reached through an employee. Enum.Parse needs the
                // manufacturer string to match a ManufacturerBiometricScanner member name exactly.
                // Otherwise it throws, and one bad record fails the whole load.
                return cloud_data.Employees
                    .Where(x => !x.Fired)
                    .Select(x => new Employee
                    {
                        Id = x.Id,
                        GroupId = x.GroupId,
                        FirstName = x.FirstName,
                        LastName = x.LastName,
                        MiddleName = x.MiddleName,
                        Fingerprints = cloud_data.EmployeeFingerprints
                            .Where(z => z.EmployeeId == x.Id)
                            .Select(y => new EmployeeFingerprint {
                                Id = y.Id,
                                Quality = y.Quality,
                                Manufacturer = (ManufacturerBiometricScanner)Enum.Parse(typeof(ManufacturerBiometricScanner), y.Manufacturer),
                                Type = y.Type,
                                EmployeeId = y.EmployeeId
                            })
                            .ToList(),
                        Cards = cloud_data.EmployeeRfids
                            .Where(z => z.EmployeeId == x.Id)
                            .Select(y => new EmployeeCard
                            {
                                Id = y.Id,
                                Card = CardReaders.Utilits.CreateCard(y.Code, y.Type),
                                EmployeeId = y.EmployeeId
                            })
                            .ToList()
                    })
                    .ToList()
                    .OrderBy(x => x.LastName)
                    .ToList();
            }
            catch (Exception e)
            {
                // The bare throw keeps the original stack trace, so the caller still sees the
                // failure after it is logged.
                _logger.Error(e, "error load employees, " + e.Message);
                throw;
            }
        }

        public IList<EmployeeGroup> GetEmployeesGroups()
        {
            try
            {
                // Groups are returned sorted by Name with the default string ordering.
                return _selrinexCloudRepository
                        .GetEmployeesGroups()
                        .Select(x => new EmployeeGroup()
                        {
                            Id = x.Id,
                            Name = x.Name,
                        })
                        .ToList()
                        .OrderBy(x => x.Name)
                        .ToList();
            }
            catch (Exception e)
            {
                _logger.Error(e, "error load employees groups");
                throw;
            }
        }

        public void SendEnrollFingerprintRequests(IList<EmployeeFingerprint> employeeFingerprints)
        {
            // DateTime.UtcNow is read per element while ToList runs, so the timestamps in one
            // batch can differ slightly. The manufacturer is sent as the enum's name, the same
            // form GetEmployees parses back. ToList<EnrollRequestDto> upcasts the items, so
            // fingerprint and card requests share one list type.
            var enrolls = employeeFingerprints.Select(x => new EnrollFingerprintRequestDto
            {
                Id = x.Id,
                EmployeeId = x.EmployeeId,
                DateTime = DateTime.UtcNow,
                EnrollType = EnrollType.FINGERPRINT,
                Template = x.Template,
                Type = x.Type,
                Quality = x.Quality,
                Manufacturer = x.Manufacturer.ToString()
            }).ToList<EnrollRequestDto>();

            // Every fingerprint goes out in a single batch; an empty input still sends a request
            // with an empty list.
            var request = new EnrollRequestsDto { Enrolls = enrolls };
            _selrinexCloudRepository.SendEnrollRequests(request);
        }

        public void SendEnrollCardRequests(IList<EmployeeCard> employeeCards)
        {
            // Each item's Card must be non-null, because Card.Code and Card.Type are read from it.
            var enrolls = employeeCards.Select(x => new EnrollCardDto
            {
                Id = x.Id,
                EmployeeId = x.EmployeeId,
                DateTime = DateTime.UtcNow,
                EnrollType = EnrollType.RFID,
                CardCode = x.Card.Code,
                Type = x.Card.Type
            }).ToList<EnrollRequestDto>();

            // Card enrollments use the same batch request and repository call as fingerprints,
            // told apart by EnrollType.RFID.
            var request = new EnrollRequestsDto { Enrolls = enrolls };
            _selrinexCloudRepository.SendEnrollRequests(request);
        }

        public RegisterDeviceResponseDto RegisterDevice(RegisterDeviceRequestDto registerRequest)
        {
            return _selrinexCloudRepository.RegisterDevice(registerRequest);
        }

        public void OpenSocked()
        {
            _selrinexCloudRepository.Open();
        }

        public void CloseSocked()
        {
            _selrinexCloudRepository.Release();
        }

        public void SendVerifyEmployeeByRfid(bool result, Byte[] captured, Guid cmdId)
        {
            _logger.Info("SelrinexCloudService - call SendVerifyEmployeeByRfid");
            // cmdId should be the Id of the VerifyEmployeeByRfidServerCommand being answered, so
            // the server can pair the reply with its command. The captured bytes travel with the
            // result.
            _selrinexCloudRepository.SendServerCmdResponse(new VerifyEmployeeByRfidServerCommandResponse(cmdId, result, captured));
        }

        private void VerifyEmployeeByFingerCmd(object sender, VerifyEmployeeByFingerServerCommand cmd)
        {
            _logger.Info("SelrinexCloudService - call VerifyEmployeeByFingerCmd");
            // The event is raised with this service as sender, not the repository. With no
            // subscribers, ?.Invoke does nothing and the command goes unanswered here.
            VerifyEmployeeByFingerAction?.Invoke(this,cmd);
        }

        private void verifyEmployeeByRfidServerCmd(object sender, VerifyEmployeeByRfidServerCommand cmd)
        {
            _logger.Info("SelrinexCloudService - call verifyEmployeeByRfidServerCmd");
            // Same forwarding as the fingerprint handler: the sender is replaced by this service,
            // and it does nothing when there are no subscribers.
            VerifyEmployeeByRfidServerAction?.Invoke(this, cmd);
        }

        public void SendVerifyEmployeeByFinger(bool result, Guid cmdId)
        {
            _logger.Info("SelrinexCloudService - call SendVerifyEmployeeByFinger");
            // Unlike the RFID reply, only the result and the command id are sent back, with no
            // captured data.
            _selrinexCloudRepository.SendServerCmdResponse(new VerifyEmployeeByFingerServerCommandResponse(cmdId, result));
        }
    }
}
