/*
 * State the simulated boards of the stand-ins share, as the printer's boards share one
 * machine: libSiUSBXp.so and libEzUsbDriver.so both link this library, so a process has
 * one copy. The heads sit in the water loops the heater board heats, and the voltage
 * controller on the carriage reads their thermistors.
 */
double standinHeadCelsius[16] = { 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40 };
