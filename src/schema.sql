-- The tables of HrmTimeGetDataLog (PostgreSQL).

-- The time-attendance machines; status true is on, false off.
CREATE TABLE IF NOT EXISTS hr_machine (
    machine_id   serial PRIMARY KEY,
    machine_name varchar(100) NOT NULL,
    status       boolean NOT NULL DEFAULT false
);

-- One row each time a service of the system logs its run.
CREATE TABLE IF NOT EXISTS hr_calculate_timer_log (
    timer_log_id serial PRIMARY KEY,
    start_time   timestamp NOT NULL,
    end_time     timestamp NOT NULL,
    machine_name varchar(100),
    ip           varchar(50),
    service_name varchar(50),
    action       varchar(50),
    result       varchar(50),
    service_type varchar(50) NOT NULL
);
