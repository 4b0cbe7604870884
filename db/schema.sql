-- Device support data: the device code of each unit model number, and the mode table, whose IDs
-- are the values of Encore.DataContainers.UnitModes. Loading it again replaces both tables.
BEGIN;

DROP TABLE IF EXISTS unit_model;
DROP TABLE IF EXISTS unit_mode;

CREATE TABLE unit_model (
    model_number text PRIMARY KEY,
    device_code  text NOT NULL
);

CREATE TABLE unit_mode (
    id             integer PRIMARY KEY,
    mode           text NOT NULL,
    mode_attribute text NOT NULL
);

INSERT INTO unit_model (model_number, device_code) VALUES
    ('9600', 'ASV4'),
    ('1100', 'VentFCV0'),
    ('1200', 'MerlinSeries'),
    ('1300', 'VentFCV3'),
    ('1400', 'MerlinHTSeries'),
    ('1500', 'OmniLab'),
    ('1600', 'DreamMapperVent'),
    ('5010', 'REMstarAutoPR'),
    ('5020', 'REMstarProPR_US'),
    ('5030', 'REMstarProWithAutoIQ'),
    ('6010', 'REMstarPro60Series'),
    ('6020', 'Q60Series'),
    ('7010', 'Nirvana');

-- A trial mode has the name of its plain mode and the attribute Trial.
INSERT INTO unit_mode (id, mode, mode_attribute) VALUES
    (0, 'Unknown', 'None'),
    (1, 'CPAP', 'None'),
    (2, 'AutoCPAP', 'None'),
    (3, 'CPAPPlus', 'None'),
    (4, 'AutoCPAPPlus', 'None'),
    (5, 'CPAPPlus', 'Extended'),
    (6, 'AutoCPAPPlus', 'Extended'),
    (7, 'CPAP', 'Trial'),
    (8, 'AutoCPAP', 'Trial'),
    (9, 'CPAPPlus', 'Trial'),
    (10, 'AutoCPAPPlus', 'Trial'),
    (11, 'S', 'None'),
    (12, 'ST', 'None'),
    (13, 'T', 'None'),
    (14, 'ASV', 'None'),
    (15, 'ASV', 'None'),
    (16, 'ASV', 'TimedDiscreteCurve'),
    (17, 'AVAPS', 'None'),
    (18, 'S9ASV', 'None'),
    (19, 'S9CPAP', 'None'),
    (20, 'MandibularRepositioning', 'None'),
    (21, 'AutoWithEPAP', 'None'),
    (22, 'CPAP', 'Trial'),
    (23, 'BiLevel', 'Trial'),
    (24, 'AutoAdjustPressure', 'Trial'),
    (25, 'AutoFlexLock', 'Trial'),
    (26, 'BackUp', 'None'),
    (27, 'CPAPRamp', 'None'),
    (28, 'DualLevel', 'None'),
    (29, 'PressureSupportVariable', 'None'),
    (30, 'PressureEnablePressureSupportVariable', 'None'),
    (31, 'AutoCPAPPressureSupportVariable', 'None'),
    (32, 'PressureEnableAutoPressureSupportVariable', 'None'),
    (33, 'PressureSupportFixed', 'None'),
    (34, 'AutoCPAPPressureSupportFixed', 'None'),
    (35, 'PressureSupportVariable', 'Trial'),
    (36, 'AutoCPAPPressureSupportVariable', 'Trial'),
    (37, 'PressureSupportFixed', 'Trial'),
    (38, 'AutoCPAPPressureSupportFixed', 'Trial');

COMMIT;
